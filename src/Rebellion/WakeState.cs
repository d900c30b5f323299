/*
 * Wake-up state: it plays a wake sound for creeps and the wake animation, then passes the
 * animation result to a stored callback and sends Idle.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    public class WakeState : State 
    {
        private ModelSpineCmp modelCmp;
        private Action<bool> successCallback;
        private StateMachineCmp fsmCmp;

        private Unit2 m_owner;

        public WakeState(Unit2 owner)
        {
            stateId = UnitState.Wake;
            m_owner = owner;
            modelCmp = owner.GetSceneComponent<ModelSpineCmp>();
            fsmCmp = owner.GetSceneComponent<StateMachineCmp>();
        }

        public override bool CanEnter(State preState, StateEvent2 inEvent, EventData inEventData)
        {
            // Stores OnComplete from the expected CallbackEventData and keeps it until Cleanup
            // clears it.
            CallbackEventData data = inEventData as CallbackEventData;
            successCallback = data.OnComplete;

            return true;
        }

        public override void Enter()
        {
            isActive = true;
            if(m_owner.Kind == UnitKind2.Creep)
            {
                Singleton<SoundManager>.Instance.PlayWake(m_owner.Rank, fsmCmp.transform.position);
            }

            modelCmp.PlayAnimation("wake", false, true).Then(OnWakeAnimEnd);
        }

        public override void Cleanup()
        {
            // Clearing the callback stops a later animation completion from calling it.
            successCallback = null;
        }

        private void OnWakeAnimEnd(bool ret)
        {
            if(successCallback != null)
            {
                successCallback(ret);
            }

            // Idle is sent whether or not this state is still active, with the default data so
            // that the idle animation plays.
            fsmCmp.HandleEvent(StateEvent2.Idle, PlayAnimData.Default);
        }
    }
}
