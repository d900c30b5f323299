// Stands in for UnityEngine.AI's NavMeshAgent: destination, speed and acceleration are held and the path is a straight line; the agent does not move by itself.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private Vector3? destination;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;

        /// <summary>The straight-line distance left to the destination; 0 without one.</summary>
        public float remainingDistance => destination.HasValue ? Vector3.Distance(transform.position, destination.Value) : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        public void ResetPath() => destination = null;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }
    }
}
