/*
 * Drives walking for a unit. CanEnter rejects movement while the unit is hurt, casting, in an
 * ability action, attacking (non-heroes only) or dead, and otherwise copies the move target, speed
 * and running flag. Enter scales the leg animation to the move speed and issues the move in one of
 * two modes. Walk mode follows the newest target on every entry. In jump mode, later entries share
 * one leg animation, and once its Start event fires, movement is fixed to the target captured at
 * that moment.
 */
using Spine;
using UnityEngine;

namespace Rebellion
{
    public class WalkState : State
    {
        private Vector2 targetPosition;
        private float moveSpeed;
        private bool moveInterp;
        private bool firstMove = true;
        private bool switchPoint;

        private Vector2 secondPosition;

        private Unit2 m_owner;
        private MovementCmp movementCmp;
        private HeroModelSpineCmp modelCmp;
        private StateMachineCmp fsmCmp;
        private TrackEntry animEntry;

        public WalkState(Unit2 owner)
        {
            stateId = UnitState.Walk;
            firstMove = true;
            m_owner = owner;
            movementCmp = owner.GetSceneComponent<MovementCmp>();
            modelCmp = owner.GetSceneComponent<HeroModelSpineCmp>();
            fsmCmp = owner.GetSceneComponent<StateMachineCmp>();
        }

        public override bool CanEnter(State preState, StateEvent2 inEvent, EventData inEventData)
        {
            bool result = true;
            // Each check reads the owner's current state through the state-machine component; the
            // first match refuses entry, and only when none matches does the movement component
            // decide.
            if (fsmCmp.IsFSMState(UnitState.Hurt))
            {
                result = false;
            }
            else if (fsmCmp.IsFSMState(UnitState.CastAbility))
            {
                result = false;
            }
            else if ((m_owner.Kind == UnitKind2.Hero && fsmCmp.IsFSMState(UnitState.AbilityAction))
                || (m_owner.Kind != UnitKind2.Hero && (fsmCmp.IsFSMState(UnitState.Attack) || fsmCmp.IsFSMState(UnitState.AbilityAction))))
            {
                // Reached for a hero in AbilityAction, or for a non-hero in Attack or
                // AbilityAction, so heroes may walk while attacking.
                result = false;
            }
            else if (fsmCmp.IsFSMState(UnitState.Die))
            {
                result = false;
            }
            else
            {
                result = movementCmp.CanMove();
            }

            if (result)
            {
                // Expects MoveEventData; the values stored here are the ones Enter uses.
                MoveEventData heroData = inEventData as MoveEventData;
                targetPosition = heroData.Direction;
                moveSpeed = heroData.Speed;
                moveInterp = heroData.IsRunning;
            }
            return result;
        }
        public override void Enter()
        {
            isActive = true;
            float animSpeed = 1.0f;
            if (movementCmp.enableTimeScale)
            {
                // Example: moveSpeed 3 with DefaultMoveSpeed 2 gives animSpeed 1.5; a moveSpeed of
                // 0 or less falls back to the component's CurrentSpeed.
                animSpeed = (moveSpeed > 0 ? moveSpeed : movementCmp.CurrentSpeed) / movementCmp.DefaultMoveSpeed;
            }

            switch (movementCmp.Walk)
            {
                case MoveMode.Walk:
                    {
                        // firstMove is true only when no move animation from an earlier entry is
                        // still running, so repeated entries do not restart it.
                        if (firstMove)
                        {
                            firstMove = false;
                            animEntry = modelCmp.PlayLegAnimation("move", false, animSpeed);
                            if (animEntry != null)
                            {
                                // The handler is declared before it is assigned so that the lambda
                                // can refer to itself and unsubscribe from both events.
                                Spine.AnimationState.TrackEntryHandler notification = null;
                                notification = state =>
                                {
                                    // Whichever of Complete or End fires first resets firstMove,
                                    // so the next entry starts a fresh animation.
                                    firstMove = true;
                                    animEntry.Complete -= notification;
                                    animEntry.End -= notification;
                                    animEntry = null;
                                };
                                animEntry.Complete += notification;
                                animEntry.End += notification;
                            }
                        }

                        if (animEntry != null)
                        {
                            // Runs on every entry so that a speed change takes effect on the
                            // animation already playing.
                            animEntry.TimeScale = animSpeed;
                        }
                        movementCmp.Move(targetPosition, moveSpeed, moveInterp, 1f);
                        modelCmp.Move(targetPosition);
                        break;
                    }
                case MoveMode.Jump:
                    {
                        if (firstMove)
                        {
                            firstMove = false;
                            // switchPoint starts false for each new jump animation.
                            switchPoint = false;

                            Spine.AnimationState.TrackEntryHandler SwitchEntry = null;
                            SwitchEntry = state =>
                            {
                                firstMove = true;
                                if (animEntry != null)
                                {
                                    animEntry.Complete -= SwitchEntry;
                                    animEntry.End -= SwitchEntry;
                                }
                                animEntry = null;
                            };

                            animEntry = modelCmp.PlayLegAnimation("move", false, animSpeed);
                            if (animEntry != null)
                            {
                                animEntry.Start += SwitchEvent;
                                animEntry.Complete += SwitchEntry;
                                animEntry.End += SwitchEntry;
                            }
                        }

                        if (animEntry != null)
                        {
                            animEntry.TimeScale = animSpeed;
                        }
                        // Before Start has fired, the move goes toward the newest target with 0 as
                        // the last argument; after that it goes to secondPosition with 1, ignoring
                        // targets received later during the same animation.
                        if (switchPoint)
                        {
                            movementCmp.Move(secondPosition, moveSpeed, moveInterp, 1f);
                            modelCmp.Move(secondPosition);
                        }
                        else
                        {
                            movementCmp.Move(targetPosition, moveSpeed, moveInterp, 0);
                            modelCmp.Move(targetPosition);
                        }
                        break;
                    }
            }
        }

        private void SwitchEvent(TrackEntry obj)
        {
            // Start toggles the flag, and a change from false to true captures the current target;
            // for example, a target received before the animation began becomes the fixed jump
            // destination.
            switchPoint = !switchPoint;

            if (switchPoint)
            {
                secondPosition = targetPosition;
            }
        }
    }
}
