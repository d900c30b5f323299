/*
 * Writes the constant Vector2.up, which is (0, 1), to StoredResult and returns Success on every
 * tick. The task takes no input, so the result never varies; OnReset puts (0, 0) back.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Stores the up vector value.")]
    [TaskCategory("Basic/Vector2")]
    public class StoreUpVector2 : Action
    {
        [Tooltip("The stored result")]
        [RequiredField]
        public SharedVector2 StoredResult;

        public override TaskStatus OnUpdate()
        {
            StoredResult.Value = Vector2.up;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            StoredResult = SharedVector2.FromVector2(Vector2.zero);
        }
    }
}
