/*
 * Blends FromVector toward ToVector by Amount, stores the point in LerpResult and returns Success
 * on every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Lerp the Vector2 by an amount.")]
    [TaskCategory("Basic/Vector2")]
    public class LerpVector2 : Action
    {
        [Tooltip("The from value")]
        public SharedVector2 FromVector;
        [Tooltip("The to value")]
        public SharedVector2 ToVector;
        [Tooltip("The amount to lerp")]
        public SharedFloat Amount;

        [RequiredField]
        [Tooltip("The lerp resut")]
        public SharedVector2 LerpResult;

        public override TaskStatus OnUpdate()
        {
            // Vector2.Lerp clamps Amount to 0..1. From (0, 0) to (10, 4), an Amount of 0.25 gives
            // (2.5, 1), and an Amount of 1.5 gives (10, 4).
            LerpResult.Value = Vector2.Lerp(FromVector.Value, ToVector.Value, Amount.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            FromVector = SharedVector2.FromVector2(Vector2.zero);
            ToVector = SharedVector2.FromVector2(Vector2.zero);
            LerpResult = SharedVector2.FromVector2(Vector2.zero);
            Amount = SharedFloat.FromFloat(0f);
        }
    }
}
