/*
 * Widens InputVector into a Vector3, stores it in Vector3Result and returns Success on every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskCategory("Basic/Vector2")]
    [TaskDescription("Stores the Vector3 value of the Vector2.")]
    public class Vector2ToVector3 : Action
    {
        [Tooltip("The Vector2 to get the Vector3 value of")]
        public SharedVector2 InputVector;

        [RequiredField]
        [Tooltip("The Vector3 value")]
        public SharedVector3 Vector3Result;

        public override TaskStatus OnUpdate()
        {
            // Unity's implicit Vector2-to-Vector3 conversion copies x and y and sets z to 0, so
            // (1, 2) becomes (1, 2, 0).
            Vector3Result.Value = InputVector.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            InputVector = SharedVector2.FromVector2(Vector2.zero);
            Vector3Result = SharedVector3.FromVector3(Vector3.zero);
        }
    }
}
