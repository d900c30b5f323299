/*
 * Plays a hit reaction when the unit takes damage. CanEnter asks the unit's hurt component whether
 * the damage applies and, if so, stores the source and hit info. Enter stops walking and starts
 * the hurt animation, and when that animation completes the machine returns to Idle if this state
 * is still active.
 */
using UnityEngine;
using Promises;

namespace Rebellion
{
    public class HurtState : State
    {
        private Unit2 srcOwner;
        private DamageInfo hurtType;
        private IPromise<bool> asyncHurt;

        private Unit2 m_owner;
        private StateMachineCmp fsmCmp;
        private ModelSpineCmp modelCmp;

        public HurtState(Unit2 owner)
        {
            stateId = UnitState.Hurt;
            m_owner = owner;
            fsmCmp = owner.GetSceneComponent<StateMachineCmp>();
            modelCmp = owner.GetSceneComponent<ModelSpineCmp>();
        }

        /// <summary>
        /// Expects DamageEventData; a missing hurt component refuses entry.
        /// </summary>
        public override bool CanEnter(State preState, StateEvent2 inEvent, EventData inEventData)
        {
            bool result = true;
            HurtBaseCmp hurtCmp = m_owner.GetSceneComponent<HurtBaseCmp>();
            if (!hurtCmp)
            {
                result = false;
            }
            else
            {
                DamageEventData eventData = inEventData as DamageEventData;
                result = hurtCmp.CanTakeDamage(eventData.Source, eventData.HitInfo);
            }

            if (result)
            {
                DamageEventData data = inEventData as DamageEventData;
                srcOwner = data.Source;
                hurtType = data.HitInfo;
            }

            return result;
        }

        public override void Enter()
        {
            isActive = true;

            // A hurt animation that is still pending is not restarted, so a new hit during it only
            // refreshes the stored source and hit info.
            if (asyncHurt == null)
            {
                if (fsmCmp.IsMovementState(UnitState.Walk))
                {
                    fsmCmp.HandleMovementEvent(StateEvent2.Idle, PlayAnimData.Default);
                }

                // Only Critical damage passes true to the model.
                asyncHurt = modelCmp.PlayHurtAnimation(hurtType.DamageType == DamageKind.Critical);
                asyncHurt.Then(OnHurtEnd);
            }
        }

        private void OnHurtEnd(bool ret)
        {
            asyncHurt = null;

            // Once TryExit has cleared isActive, a late completion sends nothing, so it cannot
            // pull the unit out of whatever state replaced Hurt.
            if (isActive)
            {
                fsmCmp.HandleEvent(StateEvent2.Idle, PlayAnimData.Default);
            }
        }
    }
}
