/*
 * Decides whether the deceptive move may run, based on whether the unit could act right now. The
 * configured entry among the unit's non-passive abilities settles the answer if that entry exists.
 * Otherwise the answer depends on whether a normal attack is possible and the target is close
 * enough.
 */
using Geometry;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
    public class DeceptiveMoveDecision : BehaviourNode
    {
        private int abilityIndex;

        public override bool CanRun(AiAgent agent, float deltaTime)
        {
            AbilityCmp abcomp = agent.Target.GetSceneComponent<AbilityCmp>();
            Unit2 t = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;

            int idx = 0;

            // idx counts only non-passive abilities and is compared before it is incremented, so
            // abilityIndex 0 means the first non-passive one. If the index is beyond the last one,
            // the loop ends and the attack test runs.
            foreach (Ability3 ability in abcomp.GetAbilities())
            {
                if (!ability.IsPassive)
                    if (idx++ == abilityIndex)
                    {
                        if (t != null && ability.IsUnitTarget() && ability.CanDoAbility(t, true))
                            return true;

                        if (ability.IsNoTarget() && ability.CanDoAbility())
                            return true;

                        // The indexed ability alone decides the result, so a usable attack is not
                        // considered here.
                        return false;
                    }
            }

            AttackCmp attcomp = agent.Target.GetSceneComponent<AttackCmp>();

            if (t != null && attcomp.CanAttack())
            {
                ModelCmp mcomp = agent.Target.GetSceneComponent<ModelCmp>();
                ModelCmp mTarget = t.GetSceneComponent<ModelCmp>();

                // The distance is measured from this unit's position to the nearest point of the
                // target's root bounds rectangle, not to its centre.
                ClosestPointResult dir = GeometryUtil.ClosestPoint((Vector2)mcomp.WorldPosition, GeometryUtil.ToRect(mTarget.RootBounds));
                FloatStat2 apcomp = agent.Target.FindComponent<FloatStat2>();

                if (agent.Target.IsMelee)
                {
                    // The integer Random.Range(3, 8) returns a value from 3 to 7, so the threshold
                    // changes on every call. For example, a value of 2 with a roll of 5 lets
                    // squared offsets up to 10 pass.
                    if (dir.Offset.sqrMagnitude <= apcomp.Value * Random.Range(3, 8))
                        return true;
                }
                else
                {
                    // This is the same as requiring the offset length to be at most the value, so
                    // a value of 4 accepts length 3 (9 <= 16).
                    if (dir.Offset.sqrMagnitude <= Mathf.Pow(apcomp.Value, 2))
                        return true;
                }
            }

            return false;
        }

        public override void LoadFromJson(LitJson.JsonData json)
        {
            base.LoadFromJson(json);

            LitJson.JsonData obj;
            json.TryGetValue("ability", out obj);
            // The "ability" key holds the index counted among non-passive abilities.
            abilityIndex = (int)obj;
        }
    }
}
