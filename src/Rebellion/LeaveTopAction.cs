/*
 * Moves the unit off whatever is above it by picking one of three downward directions at random
 * and moving for a time derived from its body width and speed. The move's completion reports
 * finished through the agent memory, but only while this action is still active.
 */
using Geometry;
using UnityEngine;
using Utils;

namespace Rebellion
{
    public class LeaveTopAction : AiAction
    {
        /// <summary>
        /// Holds √2; diagonal move durations are multiplied by it.
        /// </summary>
        private const float sqrDeterminant = 1.4142135f;

        private bool decided;

        public override void Execute(AiAgent info, float deltaTime)
        {
            var model = info.Target.GetSceneComponent<ModelCmp>();
            var mover = info.Target.GetSceneComponent<MovementCmp>();
            var chara = info.Target.FindComponent<Speed2>();
            var width = model.BodyBounds.size.x;
            // Equal weights give each of down-left, down and down-right a one-in-three chance.
            switch (RandomHelper.WeightedIndex(new float[] { 1, 1, 1 }))
            {
                case 0:
                    // Time is width × 1.4142135 / speed; width 2 and speed 4 give about 0.71 s
                    // diagonally and 0.5 s straight down.
                    mover.MoveByTime(new Vector2(-1, -1), width * sqrDeterminant / chara.Value)
                         .OnComplete(b =>
                         {
                             // A completion arriving after the action was deactivated is ignored.
                             if (!IsActive) return;
                             if (info.Memory.OnFinished != null)
                                 info.Memory.OnFinished(info);
                         });
                    break;
                case 1:
                    mover.MoveByTime(Vector2.down, width / chara.Value)
                         .OnComplete(b =>
                         {
                             if (!IsActive) return;
                             if (info.Memory.OnFinished != null)
                                 info.Memory.OnFinished(info);
                         });
                    break;
                case 2:
                    mover.MoveByTime(new Vector2(1, -1), width * sqrDeterminant / chara.Value)
                         .OnComplete(b =>
                         {
                             if (!IsActive) return;
                             if (info.Memory.OnFinished != null)
                                 info.Memory.OnFinished(info);
                         });
                    break;
            }
        }

        public override void OnEnter(AiAgent info)
        {
            decided = false;
        }

        public override void OnExit(AiAgent info)
        {

        }

        public override void SetActive(AiAgent info, bool interrupt)
        {
            base.SetActive(info, interrupt);
            // A non-interrupt deactivation cancels the timed move.
            if (!interrupt) info.Target.GetSceneComponent<MovementCmp>().StopMove();
        }
    }
}
