/*
 * Action that teleports a NavMeshAgent to a position held in a shared Vector3. OnStart resolves
 * the target GameObject and caches its agent, reusing it while the object stays the same. OnUpdate
 * warps the cached agent or, when none was found, logs a warning and fails.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityNavMeshAgent
{
    [TaskCategory("Basic/NavMeshAgent")]
    [TaskDescription("Warps agent to the provided position. Returns Success.")]
    public class NavMeshAgentWarp : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The position to warp to")]
        public SharedVector3 WarpPosition;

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
            
            // The bool returned by Warp is not checked, so the task reports Success whenever an
            // agent exists.
            navMeshAgent.Warp(WarpPosition.Value);

            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            TargetGameObject = null;
            WarpPosition = SharedVector3.FromVector3(Vector3.zero);
        }
    }
}
