/*
 * Action that copies a shared float into a NavMeshAgent's maximum speed. OnStart caches the agent
 * together with its GameObject, so the component lookup runs again only after the target changes.
 * OnUpdate writes the speed, or logs a warning and fails when no agent is present.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityNavMeshAgent
{
    [TaskDescription("Sets the maximum movement speed when following a path. Returns Success.")]
    [TaskCategory("Basic/NavMeshAgent")]
    public class NavMeshAgentSetSpeed : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The NavMeshAgent speed")]
        public SharedFloat Speed;

        // cache the navmeshagent component
        private NavMeshAgent navMeshAgent;
        private GameObject prevGameObject;

        public override void OnStart()
        {
            GameObject go = GetDefaultGameObject(TargetGameObject.Value);
            if (go != prevGameObject) {
                navMeshAgent = go.GetComponent<NavMeshAgent>();
                prevGameObject = go;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (navMeshAgent == null) {
                Debug.LogWarning("NavMeshAgent is null");
                return TaskStatus.Failure;
            }
            
            navMeshAgent.speed = Speed.Value;

            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            TargetGameObject = null;
            // With the reset value of 0, running the task sets the agent's speed to 0.
            Speed = SharedFloat.FromFloat(0f);
        }
    }
}
