/*
 * An idle state. CanEnter reads PlayAnim from the PlayAnimData and always accepts. Enter then
 * plays the looping idle animation only when that flag was set, and stops movement if the unit has
 * a MovementCmp.
 */
using UnityEngine;

namespace Rebellion
{
    public class EmptyState : State
    {
        ModelSpineCmp mModelSpine;
        MovementCmp mMovementCmp;
        bool mPlayIdle = true;
        public EmptyState(Unit2 unit)
        {
            stateId = UnitState.Empty;
            mModelSpine = unit.GetSceneComponent<ModelSpineCmp>();
            mMovementCmp = unit.GetSceneComponent<MovementCmp>();
        }

        public override bool CanEnter(State state, StateEvent2 evt, EventData dt)
        {
            var pd = dt as PlayAnimData;
            mPlayIdle = pd.PlayAnim;
            return true;
        }

        public override void Enter()
        {
            isActive = true;
            if (mPlayIdle)
                mModelSpine.PlayAnimationNoPromise("idle", true, true);
            if (mMovementCmp)
                mMovementCmp.StopMove();
        }
    }
}
