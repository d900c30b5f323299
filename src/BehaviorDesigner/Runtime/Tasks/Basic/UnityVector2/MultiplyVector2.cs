/*
 * Scales InputVector by Multiplier into ProductResult and returns Success on every tick. OnReset
 * leaves Multiplier at 0, so an unset multiplier yields (0, 0).
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Multiply the Vector2 by a float.")]
    [TaskCategory("Basic/Vector2")]
    public class MultiplyVector2 : Action
    {
        [Tooltip("The Vector2 to multiply of")]
        public SharedVector2 InputVector;
        [Tooltip("The value to multiply the Vector2 of")]
        public SharedFloat Multiplier;

        [RequiredField]
        [Tooltip("The multiplication resut")]
        public SharedVector2 ProductResult;

        public override TaskStatus OnUpdate()
        {
            // Each component is multiplied: (2, -3) times 0.5 gives (1, -1.5). A negative
            // Multiplier reverses the direction.
            ProductResult.Value = InputVector.Value * Multiplier.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            InputVector = SharedVector2.FromVector2(Vector2.zero);
            ProductResult = SharedVector2.FromVector2(Vector2.zero);
            Multiplier = SharedFloat.FromFloat(0f);
        }
    }
}
