/*
 * Copies SourceVector into TargetVector and returns Success on every tick. OnReset sets both to
 * (0, 0).
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskCategory("Basic/Vector2")]
    [TaskDescription("Sets the value of the Vector2.")]
    public class SetVector2Value : Action
    {
        [Tooltip("The Vector2 to get the values of")]
        public SharedVector2 SourceVector;

        [Tooltip("The Vector2 to set the values of")]
        public SharedVector2 TargetVector;

        public override TaskStatus OnUpdate()
        {
            // Vector2 is a value type, so the assignment copies SourceVector's current x and y
            // together in a single step.
            TargetVector.Value = SourceVector.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            SourceVector = SharedVector2.FromVector2(Vector2.zero);
            TargetVector = SharedVector2.FromVector2(Vector2.zero);
        }
    }
}
