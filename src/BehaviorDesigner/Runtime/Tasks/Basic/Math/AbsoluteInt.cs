/*
 * Behavior-tree action that overwrites a shared int with its absolute value using Mathf.Abs, so -7
 * becomes 7 and the new value is seen by every task reading that variable.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
    [TaskCategory("Basic/Math")]
    [TaskDescription("Stores the absolute value of the int.")]
    public class AbsoluteInt : Action
    {
        [Tooltip("The int to return the absolute value of")]
        public SharedInt IntValue;

        public override TaskStatus OnUpdate()
        {
            IntValue.Value = Mathf.Abs(IntValue.Value);
            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            IntValue = SharedInt.FromInt(0);
        }
    }
}
