/*
 * Action that reads a NavMeshAgent's speed setting into a shared float. OnStart finds the agent on
 * the resolved GameObject and keeps both in two fields, so repeated runs on the same object reuse
 * the component. OnUpdate fails with a warning if no agent was found.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityNavMeshAgent
{
    [TaskDescription("Gets the maximum movement speed when following a path. Returns Success.")]
    [TaskCategory("Basic/NavMeshAgent")]
    public class NavMeshAgentGetSpeed : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [SharedRequired]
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

            // The value copied is the agent's configured speed property, not its current velocity.
            Speed.Value = navMeshAgent.speed;

            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            TargetGameObject = null;
            Speed = SharedFloat.FromFloat(0f);
        }
    }
}
