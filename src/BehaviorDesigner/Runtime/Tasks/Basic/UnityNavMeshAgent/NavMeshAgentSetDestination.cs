/*
 * Action that sends a NavMeshAgent toward a world-space point held in a shared Vector3. OnStart
 * caches the agent found on the resolved GameObject, keyed by that object. OnUpdate fails when no
 * agent was found or when the agent rejects the destination, and succeeds as soon as the request
 * is accepted.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityNavMeshAgent
{
    [TaskCategory("Basic/NavMeshAgent")]
    [TaskDescription("Sets the destination of the agent in world-space units. Returns Success if the destination is valid.")]
    public class NavMeshAgentSetDestination : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [SharedRequired]
        [Tooltip("The NavMeshAgent destination")]
        public SharedVector3 Destination;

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

            // Success means only that the destination was accepted, not that the agent has
            // arrived; the task finishes in a single update.
            if (!navMeshAgent.SetDestination(Destination.Value)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            TargetGameObject = null;
            Destination = SharedVector3.FromVector3(Vector3.zero);
        }
    }
}
