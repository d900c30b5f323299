/*
 * Copies its owner's current AimTargetCmp target into this unit's own AimTargetCmp. Execute does
 * nothing when the owner is missing or flagged IsActive, or when the owner has no target or that
 * target is flagged IsActive.
 */
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class FollowOwnerAttackAction : AiAction
    {

        public override void Execute(AiAgent info, float deltaTime)
        {
            Unit2 owner = info.Target.Owner;
            if (owner == null || owner.IsActive)
                return;
            var thisMove = info.Target.GetController().GetComponent<MovementCmp>();
            var ownerTarget = owner.GetController().GetComponent<AimTargetCmp>().CurrentTarget;

            if (ownerTarget == null || ownerTarget.IsActive)
                return;
            // The copy repeats on every Execute, so a change of the owner's target is picked up on
            // the next call.
            info.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget = ownerTarget;
        }

        public override void SetActive(AiAgent info, bool interrupt)
        {
            base.SetActive(info, interrupt);
            // A non-interrupt deactivation stops any movement.
            if (!interrupt) info.Target.GetSceneComponent<MovementCmp>().StopMove();
        }

        public override void OnExit(AiAgent info)
        {
            if (IsActive) info.Target.GetSceneComponent<MovementCmp>().StopMove();
        }

        public override void LoadParameters(JsonData data)
        {
            base.LoadParameters(data);
        }
    }
}
