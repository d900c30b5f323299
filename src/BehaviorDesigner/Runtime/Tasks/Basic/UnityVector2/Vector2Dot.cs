/*
 * Stores the dot product of LeftVector and RightVector in DotResult and returns Success on every
 * tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskCategory("Basic/Vector2")]
    [TaskDescription("Stores the dot product of two Vector2 values.")]
    public class Vector2Dot : Action
    {
        [Tooltip("The left hand side of the dot product")]
        public SharedVector2 LeftVector;
        [Tooltip("The right hand side of the dot product")]
        public SharedVector2 RightVector;

        [RequiredField]
        [Tooltip("The dot product result")]
        public SharedFloat DotResult;

        public override TaskStatus OnUpdate()
        {
            // The dot product is the sum of the component products: (1, 2) and (3, 4) give 3 + 8 =
            // 11. A positive value means the vectors lie within 90 degrees of each other, zero
            // means they are perpendicular, and a negative value means they point apart.
            DotResult.Value = Vector2.Dot(LeftVector.Value, RightVector.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            LeftVector = SharedVector2.FromVector2(Vector2.zero);
            RightVector = SharedVector2.FromVector2(Vector2.zero);
            DotResult = SharedFloat.FromFloat(0f);
        }
    }
}
