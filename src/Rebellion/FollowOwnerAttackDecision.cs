/*
 * Lets the behaviour tree run the follow-owner-attack branch only when the unit has an owner whose
 * IsActive flag is unset and whose AimTargetCmp currently holds a target. Unlike
 * FollowOwnerAttackAction, it does not check the target's own IsActive flag.
 */
using Geometry;
using LitJson;

namespace Rebellion
{
    public class FollowOwnerAttackDecision : BehaviourNode
    {
        public override bool CanRun(AiAgent info, float deltaTime)
        {
            Unit2 owner = info.Target.Owner;
            if (owner == null || owner.IsActive)
                return false;
            var ownerTarget = owner.GetController().GetComponent<AimTargetCmp>().CurrentTarget;
            if (ownerTarget != null)
            {
                return true;
            }

            return false;
        }

        public override void LoadFromJson(JsonData data)
        {
            base.LoadFromJson(data);
        }
    }
}
