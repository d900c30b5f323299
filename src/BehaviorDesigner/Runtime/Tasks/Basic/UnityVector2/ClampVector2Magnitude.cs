/*
 * Shortens InputVector to at most MaxLength, stores it in ClampedResult and returns Success on
 * every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Clamps the magnitude of the Vector2.")]
    [TaskCategory("Basic/Vector2")]
    public class ClampVector2Magnitude : Action
    {
        [Tooltip("The Vector2 to clamp the magnitude of")]
        public SharedVector2 InputVector;
        [Tooltip("The max length of the magnitude")]
        public SharedFloat MaxLength;

        [RequiredField]
        [Tooltip("The clamp magnitude resut")]
        public SharedVector2 ClampedResult;

        public override TaskStatus OnUpdate()
        {
            // The direction is kept and only the length is capped. With MaxLength 2, (3, 4)
            // becomes (1.2, 1.6), while (0.3, 0.4) passes through unchanged.
            ClampedResult.Value = Vector2.ClampMagnitude(InputVector.Value, MaxLength.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            InputVector = SharedVector2.FromVector2(Vector2.zero);
            ClampedResult = SharedVector2.FromVector2(Vector2.zero);
            MaxLength = SharedFloat.FromFloat(0f);
        }
    }
}
