/*
 * Action that writes a shared float into a NavMeshAgent's acceleration, in units per second
 * squared. OnStart resolves the target GameObject and caches its agent, calling GetComponent again
 * only when the object differs from the one seen last time. OnUpdate uses the cached agent, logs a
 * warning and fails if there is none, and otherwise succeeds.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityNavMeshAgent
{
    [TaskDescription("Sets the maximum acceleration of an agent as it follows a path, given in units / sec^2. Returns Success.")]
    [TaskCategory("Basic/NavMeshAgent")]
    public class NavMeshAgentSetAcceleration : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The NavMeshAgent acceleration")]
        public SharedFloat Acceleration;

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
            
            navMeshAgent.acceleration = Acceleration.Value;

            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            TargetGameObject = null;
            // After reset the acceleration value is 0, so running the task without changing it
            // sets the agent's acceleration to 0.
            Acceleration = SharedFloat.FromFloat(0f);
        }
    }
}
