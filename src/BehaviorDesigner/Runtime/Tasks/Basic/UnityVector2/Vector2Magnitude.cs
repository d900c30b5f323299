/*
 * Stores the length of InputVector in MagnitudeResult and returns Success on every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskCategory("Basic/Vector2")]
    [TaskDescription("Stores the magnitude of the Vector2.")]
    public class Vector2Magnitude : Action
    {
        [Tooltip("The Vector2 to get the magnitude of")]
        public SharedVector2 InputVector;

        [RequiredField]
        [Tooltip("The magnitude of the vector")]
        public SharedFloat MagnitudeResult;

        public override TaskStatus OnUpdate()
        {
            // The length is the square root of x² + y²: (3, 4) gives 5, and the zero vector gives
            // 0.
            MagnitudeResult.Value = InputVector.Value.magnitude;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            InputVector = SharedVector2.FromVector2(Vector2.zero);
            MagnitudeResult = SharedFloat.FromFloat(0f);
        }
    }
}
