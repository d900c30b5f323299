/*
 * Plays the "sleep" animation through the model component on entry and accepts every event through
 * the base CanEnter.
 */
using UnityEngine;

namespace Rebellion
{
    public class SleepState : State
    {
        private ModelSpineCmp modelCmp;

        public SleepState(Unit2 owner)
        {
            stateId = UnitState.Sleep;
            modelCmp = owner.GetSceneComponent<ModelSpineCmp>();
        }

        public override void Enter()
        {
            isActive = true;
            modelCmp.PlayAnimationNoPromise("sleep", true, true);
        }
    }

}
