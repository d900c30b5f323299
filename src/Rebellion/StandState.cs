/*
 * Stand state for units with a hero model: on entry it plays the idle leg animation when requested
 * and stops movement.
 */
using UnityEngine;

namespace Rebellion
{
    public class StandState : State
    {
        private bool isLoop;

        private HeroModelSpineCmp heroModelCmp;
        private Unit2 m_owner;
        private MovementCmp movementCmp;

        public StandState(Unit2 owner)
        {
            stateId = UnitState.Stand;
            m_owner = owner;
            heroModelCmp = owner.GetSceneComponent<HeroModelSpineCmp>();
            movementCmp = owner.GetSceneComponent<MovementCmp>();
        }

        /// <summary>
        /// Entry is refused when the unit has no movement component; otherwise PlayAnim from the
        /// expected PlayAnimData decides whether the leg animation restarts.
        /// </summary>
        public override bool CanEnter(State preState, StateEvent2 inEvent, EventData inEventData)
        {
            bool result = true;
            if (!(movementCmp))
            {
                result = false;
            }
            if (result)
            {
                PlayAnimData data = inEventData as PlayAnimData;
                isLoop = data.PlayAnim;
            }
            return result;
        }

        public override void Enter()
        {
            isActive = true;

            if (isLoop)
            {
                // Only the leg track is set, at normal speed.
                heroModelCmp.PlayLegAnimation("idle", true, 1f);
            }
            if (movementCmp)
            {
                movementCmp.StopMove();
            }
        }
    }
}
