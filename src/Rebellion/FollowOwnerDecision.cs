/*
 * Decides whether the unit should start following its owner: it returns true only when an owner
 * exists, its IsActive flag is unset, and it is farther than range from this unit.
 */
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class FollowOwnerDecision : BehaviourNode
    {
        private float range;

        public override bool CanRun(AiAgent info, float deltaTime)
        {
            Unit2 owner = info.Target.Owner;
            if (owner == null || owner.IsActive) return false;
            var targetUnit = owner.GetController();
            var thisUnit = info.Target.GetController();

            // Comparing squared lengths avoids a square root; with range 3 and an offset of (3, 4,
            // 0), 25 > 9, so the decision fires.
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
            // range is read from the "range" key in the node's JSON.
            range = jsonData.ToFloat();
        }
    }
}
