/*
 * Plays a single ability animation as a unit state. CanEnter copies the animation name, speed
 * value, two callbacks and loop flag from the AnimationEventData. Enter plays the animation
 * through the model component. When the playback promise resolves, FinishAbilityAction is sent
 * only if this animation is still the last one stored, and the completion callback runs unless the
 * state is inactive.
 */
using System;
using Promises;
using UnityEngine;


namespace Rebellion
{
    public class AbilityActionState : State
    {
        string mAnimationName;
        float mSpeedScale;
        System.Action<bool> mCallback;
        System.Action mCancelIfSwitch;
        Boolean mLoop;
        ModelSpineCmp mModelSpine;
        StateMachineCmp mSmif;
        Unit2 mUnit;
        public AbilityActionState(Unit2 unit)
        {
            stateId = UnitState.AbilityAction;
            mUnit = unit;
            mModelSpine = unit.GetSceneComponent<ModelSpineCmp>();
            mSmif = unit.GetSceneComponent<StateMachineCmp>();
        }

        public override bool CanEnter(State state, StateEvent2 evt, EventData dt)
        {
            var pd = dt as AnimationEventData;
            mAnimationName = pd.AnimationName;
            // The event's Duration field is passed on as the playback speed scale.
            mSpeedScale = pd.Duration;
            mCallback = pd.OnComplete;
            mCancelIfSwitch = pd.OnFinish;
            mLoop = pd.Loop;
            return true;
        }

        public override void Enter()
        {
            // The name and callback are captured here, so a later CanEnter that overwrites the
            // fields does not change what this playback's handler compares or calls.
            var name = mAnimationName;
            var onDone = mCallback;
            Action<bool> calback = (bool b) =>
            {
                if (!isActive)
                    return;

                if (!b)
                {
                    Debug.LogWarning("AbilityActionState Not Complete " + name + ",cur:" + mAnimationName);
                }
                // If a newer ability animation was stored since this one started, the names differ
                // and the finish event is skipped.
                if ( name.Equals(mAnimationName) ) {
                    mSmif.HandleEvent(StateEvent2.FinishAbilityAction, PlayAnimData.Default);
                }
                onDone?.Invoke(b);
            };

            isActive = true;
            mModelSpine.PlayAbilityAnimation(name, mSpeedScale, mCancelIfSwitch, mLoop, true).Then(calback);
        }

        public override bool TryExit()
        {
            return base.TryExit();
        }

        public override void Cleanup()
        {
            mCancelIfSwitch = null;
            mCallback = null;
        }
    }
}
