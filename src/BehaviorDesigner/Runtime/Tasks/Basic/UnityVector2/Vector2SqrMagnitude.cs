/*
 * Stores the squared length of InputVector in SqrMagnitudeResult and returns Success on every
 * tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Stores the square magnitude of the Vector2.")]
    [TaskCategory("Basic/Vector2")]
    public class Vector2SqrMagnitude : Action
    {
        [Tooltip("The Vector2 to get the square magnitude of")]
        public SharedVector2 InputVector;

        [RequiredField]
        [Tooltip("The square magnitude of the vector")]
        public SharedFloat SqrMagnitudeResult;

        public override TaskStatus OnUpdate()
        {
            // The squared length is x² + y², with no square root taken: (3, 4) gives 25. Comparing
            // it with a squared threshold orders vectors the same way as comparing their lengths.
            SqrMagnitudeResult.Value = InputVector.Value.sqrMagnitude;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            InputVector = SharedVector2.FromVector2(Vector2.zero);
            SqrMagnitudeResult = SharedFloat.FromFloat(0f);
        }
    }
}
