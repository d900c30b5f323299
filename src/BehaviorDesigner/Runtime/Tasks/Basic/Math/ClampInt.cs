/*
 * Integer counterpart of the float clamp: it reads a shared int, clamps it between two shared int
 * bounds with Mathf.Clamp, stores it back, and always succeeds.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
    [TaskDescription("Clamps the int between two values.")]
    [TaskCategory("Basic/Math")]
    public class ClampInt : Action
    {
        [Tooltip("The int to clamp")]
        public SharedInt ClampedInt;
        [Tooltip("The maximum value of the int")]
        public SharedInt MinInt;
        [Tooltip("The maximum value of the int")]
        public SharedInt MaxInt;

        public override TaskStatus OnUpdate()
        {
            // Example: 15 with bounds 3 and 9 becomes 9. With the defaults set by OnReset, both
            // bounds are 0, so any value becomes 0.
            ClampedInt.Value = Mathf.Clamp(ClampedInt.Value, MinInt.Value, MaxInt.Value);
            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            ClampedInt = SharedInt.FromInt(0); MinInt = SharedInt.FromInt(0); MaxInt = SharedInt.FromInt(0);
        }
    }
}
