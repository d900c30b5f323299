/*
 * Behavior-tree action that limits a shared float to the range given by two other shared floats,
 * writes the result back into the same variable, and always returns Success.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
    [TaskCategory("Basic/Math")]
    [TaskDescription("Clamps the float between two values.")]
    public class ClampFloat : Action
    {
        [Tooltip("The float to clamp")]
        public SharedFloat ClampedFloat;
        [Tooltip("The maximum value of the float")]
        public SharedFloat MinFloat;
        [Tooltip("The maximum value of the float")]
        public SharedFloat MaxFloat;

        public override TaskStatus OnUpdate()
        {
            // Example: a value of 12 with bounds 0 and 10 is stored as 10, a value of -1 becomes
            // 0, and a value already inside the range is left as it is.
            ClampedFloat.Value = Mathf.Clamp(ClampedFloat.Value, MinFloat.Value, MaxFloat.Value);
            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            ClampedFloat = SharedFloat.FromFloat(0f);
            MinFloat = SharedFloat.FromFloat(0f);
            MaxFloat = SharedFloat.FromFloat(0f);
        }
    }
}
