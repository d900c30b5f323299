/*
 * Behavior-tree action that copies a NavMeshAgent's remaining path distance into a shared float.
 * OnStart resolves the target GameObject and caches its agent, and OnUpdate reads from that cache,
 * so OnStart must run first. If the object has no NavMeshAgent, the task logs a warning and fails
 * without writing a value.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityNavMeshAgent
{
    [TaskCategory("Basic/NavMeshAgent")]
    [TaskDescription("Gets the distance between the agent's position and the destination on the current path. Returns Success.")]
    public class NavMeshAgentGetRemainingDistance : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [SharedRequired]
        [Tooltip("The remaining distance")]
        public SharedFloat RemainingDistance;

        // cache the navmeshagent component
        private NavMeshAgent navMeshAgent;
        /// <summary>
        /// The last GameObject whose agent was looked up; together with navMeshAgent it lets the
        /// lookup repeat only when the target changes.
        /// </summary>
        private GameObject prevGameObject;

        public override void OnStart()
        {
            GameObject go = GetDefaultGameObject(TargetGameObject.Value);
            // GetComponent is skipped when OnStart sees the same object as before; OnReset does
            // not clear this cache.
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

            RemainingDistance.Value = navMeshAgent.remainingDistance;

            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            TargetGameObject = null;
            RemainingDistance = SharedFloat.FromFloat(0f);
        }
    }
}
