/*
 * Copies SourceVector into TargetVector and returns Success on every tick. OnReset sets both to
 * (0, 0, 0).
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector3
{
    [TaskDescription("Sets the value of the Vector3.")]
    [TaskCategory("Basic/Vector3")]
    public class SetVector3Value : Action
    {
        [Tooltip("The Vector3 to get the values of")]
        public SharedVector3 SourceVector;

        [Tooltip("The Vector3 to set the values of")]
        public SharedVector3 TargetVector;

        public override TaskStatus OnUpdate()
        {
            // The whole Vector3 is assigned as one value, so all three components change together
            // and none is left from the old value.
            TargetVector.Value = SourceVector.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            SourceVector = SharedVector3.FromVector3(Vector3.zero);
            TargetVector = SharedVector3.FromVector3(Vector3.zero);
        }
    }
}
