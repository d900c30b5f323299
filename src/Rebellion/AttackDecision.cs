/*
 * Decides whether the unit should attack now. The unit must not be attacking, casting, in an
 * ability action or hurt, and AttackCmp must allow an attack on a present target. The target's
 * root bounds must also lie within the radius held by the unit's FloatStat2. Melee units must
 * additionally be level with the target, and if they are not, onNotMove is raised.
 */
using Lanritec.Sdk.Extentions;
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class AttackDecision : BehaviourNode
    {
        public override bool CanRun(AiAgent data, float deltaTime)
        {
            var state = data.Target.GetController().GetComponent<StateMachineCmp>();
            // The busy-state gate comes first, so no target or range work is done while the unit
            // is already acting or hurt.
            if(state.IsFSMState(UnitState.Attack) || state.IsFSMState(UnitState.AbilityAction) || state.IsFSMState(UnitState.CastAbility) || state.IsFSMState(UnitState.Hurt))
            return false;            var target = data.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
            var attack = data.Target.GetSceneComponent<AttackCmp>();
            
            if(target != null && attack.CanAttack())
            {
                var model = data.Target.GetSceneComponent<ModelCmp>();
                var bounds = target.GetSceneComponent<ModelCmp>();
                var size = data.Target.FindComponent<FloatStat2>();
                var weaponBounds = GeometryUtil.ToRect(bounds.RootBounds);
                var collision = GeometryUtil.ClosestPoint(model.WorldPosition, weaponBounds);
                // Comparing squared values avoids a square root. With a stat of 2, an offset of
                // (1.5, 1.5) gives 4.5 against 4, so the target is out of range.
                if(collision.offset.sqrMagnitude <= Mathf.Pow(size.Value,2))
                {
                    if(data.Target.IsMelee ==true)
                    {
                        // Melee units also need their y within 0.2 of the bounds' centre y. For
                        // example, 1.0 against 1.15 passes, while 1.0 against 1.3 raises onNotMove
                        // and returns false.
                        if(Mathf.Abs(model.WorldPosition.y - weaponBounds.center.y) <= 0.2f) return true;
                        if(data.Memory.onNotMove != null)data.Memory.onNotMove(data);

                        return false;
                    }
                    return true;
                }
            }

            return false;
        }
        public override void LoadFromJson(JsonData jnode)
        {
            base.LoadFromJson(jnode);
        }
    }
}
