/*
 * Behavior-tree action that replaces a shared float with its absolute value in place and succeeds
 * on every run; for example -3.5 becomes 3.5, while 2 stays 2.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
    [TaskDescription("Stores the absolute value of the float.")]
    [TaskCategory("Basic/Math")]
    public class AbsoluteFloat : Action
    {
        [Tooltip("The float to return the absolute value of")]
        public SharedFloat FloatValue;

        public override TaskStatus OnUpdate()
        {
            FloatValue.Value = Mathf.Abs(FloatValue.Value);
            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            FloatValue = SharedFloat.FromFloat(0f);
        }
    }
}
