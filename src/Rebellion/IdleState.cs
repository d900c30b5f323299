/*
 * Idle state that can replay the idle animation on entry and halts movement for non-hero units.
 */
using UnityEngine;

namespace Rebellion
{
    public class IdleState : State
    {
        private Unit2 m_owner;
        private MovementCmp movementCmp;
        private ModelSpineCmp modelCmp;

        private bool isLoop = true;

        public IdleState(Unit2 owner)
        {
            stateId = UnitState.Idle;
            m_owner = owner;
            modelCmp = owner.GetSceneComponent<ModelSpineCmp>();
            movementCmp = owner.GetSceneComponent<MovementCmp>();
        }

        public override bool CanEnter(State preState, StateEvent2 inEvent, EventData inEventData)
        {
            // PlayAnim false lets the unit enter Idle without restarting the idle animation; the
            // data is expected to be PlayAnimData.
            PlayAnimData data = inEventData as PlayAnimData;
            isLoop = data.PlayAnim;
            return true;
        }

        public override void Enter()
        {
            isActive = true;

            if (isLoop)
            {
                modelCmp.PlayAnimationNoPromise("idle", true, false);
            }

            // Heroes keep their movement running here.
            if (m_owner.Kind != UnitKind2.Hero && movementCmp)
            {
                movementCmp.StopMove();
            }
        }

        public override bool TryExit()
        {
            // Restores the default so that the next entry plays the animation unless told
            // otherwise.
            isLoop = true;

            return true;
        }
    }
}
