/*
 * Reports whether the current aim target lies within the unit's range. It uses the same
 * closest-point test on the target's root bounds as the attack decision, but does not check
 * AttackCmp or melee alignment. It returns false while the unit is attacking, casting, in an
 * ability action or hurt.
 */
using Lanritec.Sdk.Extentions;
using Geometry;
using UnityEngine;

namespace Rebellion
{
    public class AttackRangeDecision : BehaviourNode
    {
        public override bool CanRun(AiAgent data, float deltaTime)
        {
            var state = data.Target.GetController().GetComponent<StateMachineCmp>();
            if(state.IsFSMState(UnitState.Attack) || state.IsFSMState(UnitState.AbilityAction) || state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.Hurt))
            return false;
            
            var target = data.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
            if(target != null)
            {
                var model = data.Target.GetSceneComponent<ModelCmp>();
                var bounds = target.GetSceneComponent<ModelCmp>();
                var size = data.Target.FindComponent<FloatStat2>();
                var weaponBounds = GeometryUtil.ToRect(bounds.RootBounds);
                var collision = GeometryUtil.ClosestPoint(model.WorldPosition, weaponBounds);
                // The range stat is squared to match sqrMagnitude, and a distance equal to the
                // radius counts as in range.
                if(collision.offset.sqrMagnitude <= Mathf.Pow(size.Value,2))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
