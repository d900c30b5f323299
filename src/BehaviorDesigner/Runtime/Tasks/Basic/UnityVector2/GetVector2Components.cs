/*
 * Splits InputVector into its components, writing x to XResult and y to YResult, and returns
 * Success on every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskCategory("Basic/Vector2")]
    [TaskDescription("Stores the X and Y values of the Vector2.")]
    public class GetVector2Components : Action
    {
        [Tooltip("The Vector2 to get the values of")]
        public SharedVector2 InputVector;

        [RequiredField]
        [Tooltip("The X value")]
        public SharedFloat XResult;

        [RequiredField]
        [Tooltip("The Y value")]
        public SharedFloat YResult;

        public override TaskStatus OnUpdate()
        {
            // For an input of (3, -2), XResult gets 3 and YResult gets -2. InputVector itself is
            // only read.
            XResult.Value = InputVector.Value.x;
            YResult.Value = InputVector.Value.y;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            InputVector = SharedVector2.FromVector2(Vector2.zero);
            XResult = SharedFloat.FromFloat(0f);
            YResult = SharedFloat.FromFloat(0f);
        }
    }
}
