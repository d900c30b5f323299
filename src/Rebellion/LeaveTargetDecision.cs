/*
 * Allows the leave-target branch only when the unit holds an aim target whose IsActive flag is
 * unset and its MovementCmp reports that it can move.
 */
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class LeaveTargetDecision : BehaviourNode
    {
        public override bool CanRun(AiAgent info, float deltaTime)
        {
            Unit2 target = info.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
            if (target != null && !target.IsActive)
            {
                if (!info.Target.GetSceneComponent<MovementCmp>().CanMove())
                {
                    //不可移动
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
