/*
 * Gate for the straight-line follow action: it succeeds when the unit has an owner with IsActive
 * unset that lies more than range away.
 */
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class FollowOwnerNonAStarDecision : BehaviourNode
    {
        private float range;

        public override bool CanRun(AiAgent info, float deltaTime)
        {
            Unit2 owner = info.Target.Owner;
            if (owner == null || owner.IsActive) return false;
            var targetUnit = owner.GetController();
            var thisUnit = info.Target.GetController();

            // Compares squared lengths, so range 2 against an offset of length 2.5 gives 6.25 > 4
            // and returns true.
            if ((targetUnit.transform.position - thisUnit.transform.position).sqrMagnitude > range * range)
            {
                return true;
            }

            return false;
        }

        public override void LoadFromJson(JsonData data)
        {
            base.LoadFromJson(data);
            JsonData jsonData;
            data.TryGetValue("range", out jsonData);
            range = jsonData.ToFloat();
        }
    }
}
