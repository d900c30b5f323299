/*
 * Allows escape when the unit is both badly hurt and close to its target.
 */
using Geometry;
using UnityEngine;

namespace Rebellion
{
    public class EscapeDecision : BehaviourNode
    {
        private float healthPercent;

        public override bool CanRun(AiAgent agent, float deltaTime)
        {
            Unit2 t = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
            if (t != null)
            {
                Health2 hcomp = agent.Target.FindComponent<Health2>();
                // This gives health on a 0 to 100 scale, so the threshold from JSON uses the same
                // scale. For example, 30 of 100 health gives 30.
                float healthpercent = hcomp.Current * 100f / hcomp.Max;

                ModelCmp tmd = t.GetSceneComponent<ModelCmp>();
                ModelCmp mc = agent.Target.GetSceneComponent<ModelCmp>();
                float sqrdistance = (tmd.WorldPosition - mc.WorldPosition).sqrMagnitude;

                FloatStat2 apcomp = agent.Target.FindComponent<FloatStat2>();

                // Both conditions must hold. With a threshold of 40 and a value of 10, a unit at
                // 30 percent health escapes only if it is nearer than 4.
                if (healthpercent < healthPercent && Mathf.Sqrt(sqrdistance) < apcomp.Value * 2f / 5f)
                    return true;

                return false;
            }

            return false;
        }

        public override void LoadFromJson(LitJson.JsonData json)
        {
            base.LoadFromJson(json);

            LitJson.JsonData obj;
            json.TryGetValue("healthpercent", out obj);
            healthPercent = obj.ToFloat();
        }
    }
}
