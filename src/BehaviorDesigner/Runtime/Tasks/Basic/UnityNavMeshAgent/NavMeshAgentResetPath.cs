/*
 * Action that clears a NavMeshAgent's current path. OnStart looks up the agent and caches it
 * against its GameObject. OnUpdate relies on that cache and fails with a warning when the object
 * has no agent.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityNavMeshAgent
{
    [TaskDescription("Clears the current path. Returns Success.")]
    [TaskCategory("Basic/NavMeshAgent")]
    public class NavMeshAgentResetPath : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;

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

            // The task returns Success after this call without checking whether a path existed, so
            // it also succeeds on an idle agent.
            navMeshAgent.ResetPath();

            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            TargetGameObject = null;
        }
    }
}
