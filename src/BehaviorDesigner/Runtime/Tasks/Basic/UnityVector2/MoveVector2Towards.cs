/*
 * Steps from CurrentPosition toward TargetPosition by at most MoveSpeed units per second and
 * writes the new point to MoveResult. CurrentPosition is only read, so each tick steps from
 * whatever value it holds then.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Move from the current position to the target position.")]
    [TaskCategory("Basic/Vector2")]
    public class MoveVector2Towards : Action
    {
        [Tooltip("The current position")]
        public SharedVector2 CurrentPosition;
        [Tooltip("The target position")]
        public SharedVector2 TargetPosition;
        [Tooltip("The movement speed")]
        public SharedFloat MoveSpeed;

        [RequiredField]
        [Tooltip("The move resut")]
        public SharedVector2 MoveResult;

        public override TaskStatus OnUpdate()
        {
            // Scaling by Time.deltaTime makes the step frame-rate independent: MoveSpeed 5 at 0.02
            // s per frame moves 0.1 units. MoveTowards stops on the target rather than passing it.
            MoveResult.Value = Vector2.MoveTowards(CurrentPosition.Value, TargetPosition.Value, MoveSpeed.Value * Time.deltaTime);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            CurrentPosition = SharedVector2.FromVector2(Vector2.zero);
            TargetPosition = SharedVector2.FromVector2(Vector2.zero);
            MoveResult = SharedVector2.FromVector2(Vector2.zero);
            MoveSpeed = SharedFloat.FromFloat(0f);
        }
    }
}
