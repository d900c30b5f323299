/*
 * Stores the unit-length direction of InputVector in NormalizedResult and returns Success on every
 * tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Normalize the Vector2.")]
    [TaskCategory("Basic/Vector2")]
    public class NormalizeVector2 : Action
    {
        [Tooltip("The Vector2 to normalize")]
        public SharedVector2 InputVector;

        [RequiredField]
        [Tooltip("The normalized resut")]
        public SharedVector2 NormalizedResult;

        public override TaskStatus OnUpdate()
        {
            // An input of (3, 4) becomes (0.6, 0.8). Unity's normalized returns the zero vector
            // when the input is too short to normalize, so (0, 0) stays (0, 0).
            NormalizedResult.Value = InputVector.Value.normalized;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            InputVector = SharedVector2.FromVector2(Vector2.zero);
            NormalizedResult = SharedVector2.FromVector2(Vector2.zero);
        }
    }
}
