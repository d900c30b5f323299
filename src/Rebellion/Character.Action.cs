/*
 * A unit's walk state plays the looping "move" Spine animation and drives MovementCmp each time
 * the state is entered. CanEnter filters by the current FSM state and stores the direction, speed
 * and running flag that Enter then uses. The first Enter starts the animation and keeps its track
 * entries. Later Enters only rescale their speed until an Interrupt or Dispose on the first track
 * clears them and sets isFirstMove again. In Jump mode, Spine events on that track flip
 * horizontalSwitch, which changes the direction and last argument passed to Move.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using DG.Tweening;
using UnityEngine;
using Object = System.Object;

namespace Rebellion
{
    public class MovementAction : State
    {
        #region Variables and Properties

        private Vector2 moveDirection;
        private float moveSpeed;
        private bool isRunning;

        private Unit2 unit;

        private MovementCmp movementCmp;
        private ModelSpineCmp modelSpineCmp;
        private StateMachineCmp stateMachineCmp;

        /// <summary>
        /// This is filled only by the first Enter of a run and set to null by the track-end
        /// handlers, so later Enters reuse the same entries.
        /// </summary>
        System.Collections.Generic.List<Spine.TrackEntry> moveTrackEntries;

        /// <summary>
        /// This is true until the animation starts and is set back to true when its first track is
        /// interrupted or disposed, so the next Enter starts the animation again.
        /// </summary>
        private bool isFirstMove;
        /// <summary>
        /// This is reset to false at the start of each jump animation and toggled by
        /// OnHorizontalSwitch.
        /// </summary>
        private bool horizontalSwitch;
        /// <summary>
        /// This holds a copy of moveDirection taken when horizontalSwitch turns on. The switched
        /// phase keeps moving along that copy even if later CanEnter calls change moveDirection.
        /// </summary>
        private Vector2 oppositeMoveDirection;

        #endregion

        #region Methods
        
        public MovementAction(Unit2 owner)
        {
            stateId = UnitState.Walk;
            this.isFirstMove = true;
            
            this.unit = owner;
            
            this.movementCmp = owner.GetSceneComponent<MovementCmp>();
            this.modelSpineCmp = owner.GetSceneComponent<ModelSpineCmp>();
            this.stateMachineCmp = owner.GetSceneComponent<StateMachineCmp>();
        }

        /// <summary>
        /// Hurt, CastAbility and Die always block the walk state. Heroes are also blocked by
        /// AbilityAction but not by Attack, while other units are blocked by both. Only when none
        /// of these match does MovementCmp.CanMove decide.
        /// </summary>
        public override bool CanEnter(State previous, StateEvent2 stateEvent, EventData eventData)
        {
            Boolean canEnter = true;
            if (stateMachineCmp.IsFSMState(UnitState.Hurt))
            {
                canEnter = false;
            }
            else if (stateMachineCmp.IsFSMState(UnitState.CastAbility))
            {
                canEnter = false;
            }
            else if (unit.Kind == UnitKind2.Hero && stateMachineCmp.IsFSMState(UnitState.AbilityAction))
            {
                canEnter = false;
            }
            else if (unit.Kind != UnitKind2.Hero &&
                     (stateMachineCmp.IsFSMState(UnitState.Attack) || stateMachineCmp.IsFSMState(UnitState.AbilityAction)))
            {
                canEnter = false;
            }
            else if (stateMachineCmp.IsFSMState(UnitState.Die))
            {
                canEnter = false;
            }
            else
            {
                canEnter = movementCmp.CanMove();
            }

            if (canEnter == true)
            {
                // When the state can be entered, eventData must be a MoveEventData; any other type
                // leaves moveData null and the next line throws.
                MoveEventData moveData = eventData as MoveEventData;
                this.moveDirection = moveData.Direction;
                this.moveSpeed = moveData.Speed;
                this.isRunning = moveData.IsRunning;
            }

            return canEnter;
        }


        public override void Enter()
        {
            isActive = true;
            var startMoveSpeed = 1f;
            // The animation speed is the ratio of the requested speed to the default one. For
            // example, moveSpeed 3 with DefaultMoveSpeed 2 gives a time scale of 1.5, and a
            // moveSpeed of 0 falls back to CurrentSpeed.
            if (movementCmp.enableTimeScale)
                startMoveSpeed = (moveSpeed > 0 ? moveSpeed : movementCmp.CurrentSpeed) / movementCmp.DefaultMoveSpeed;

            if (movementCmp.Walk == MoveMode.Walk)
            {
                if (isFirstMove)
                {
                    isFirstMove = false;
                    moveTrackEntries = modelSpineCmp.PlayAnimationRetTrack("move", startMoveSpeed, false, true);
                    if (moveTrackEntries[0] != null)
                    {
                        // This empty handler subscribes the first track's Event without doing
                        // anything.
                        void IgnoreEvent(Spine.TrackEntry trackEntry, Spine.SpineEventArgs eventArgs) { }

                        moveTrackEntries[0].Event += IgnoreEvent;
                        Spine.AnimationState.TrackEntryHandler handler = null;
                        // Unsubscribing through the captured handler detaches the callback from
                        // both Interrupt and Dispose, so it runs at most once per animation.
                        void OnWalkTrackEnd(Spine.TrackEntry trackEntry)
                        {
                            isFirstMove = true;
                            moveTrackEntries[0].Interrupt -= handler;
                            moveTrackEntries[0].Dispose -= handler;
                            moveTrackEntries = null;
                        }

                        handler = new Spine.AnimationState.TrackEntryHandler(OnWalkTrackEnd);
                        moveTrackEntries[0].Interrupt += handler;
                        moveTrackEntries[0].Dispose += handler;
                    }
                }

                // This relies on moveTrackEntries being set by a first Enter. Every returned entry
                // gets the new time scale, not only the first.
                if (moveTrackEntries[0] != null)
                {
                    for (int i = 0; i < moveTrackEntries.Count; i++)
                    {
                        moveTrackEntries[i].TimeScale = startMoveSpeed;
                    }
                }

                movementCmp.Move(moveDirection, moveSpeed, isRunning, 1f);
                modelSpineCmp.Move(moveDirection);
            }
            else if (movementCmp.Walk == MoveMode.Jump)
            {
                if (isFirstMove)
                {
                    isFirstMove = false;
                    horizontalSwitch = false;

                    Spine.AnimationState.TrackEntryHandler handler = null;
                    // Unlike the walk handler, this checks the first entry for null before
                    // unsubscribing.
                    void OnJumpTrackEnd(Spine.TrackEntry trackEntry)
                    {
                        isFirstMove = true;
                        if (moveTrackEntries[0] != null)
                        {
                            moveTrackEntries[0].Interrupt -= handler;
                            moveTrackEntries[0].Dispose -= handler;
                        }

                        moveTrackEntries = null;
                    }

                    handler = new Spine.AnimationState.TrackEntryHandler(OnJumpTrackEnd);

                    // The handler is created before the animation starts so it can be attached to
                    // the first track right away.
                    moveTrackEntries = modelSpineCmp.PlayAnimationRetTrack("move", startMoveSpeed, false, true);
                    if (moveTrackEntries[0] != null)
                    {
                        moveTrackEntries[0].Event += OnHorizontalSwitch;
                        moveTrackEntries[0].Interrupt += handler;
                        moveTrackEntries[0].Dispose += handler;
                    }
                }

                if (moveTrackEntries[0] != null)
                {
                    for (int i = 0; i < moveTrackEntries.Count; i++)
                    {
                        moveTrackEntries[i].TimeScale = startMoveSpeed;
                    }
                }

                // Outside the switched phase, Move gets 0f as its last argument and the current
                // moveDirection. Inside it, Move gets 1f and the saved copy.
                if (horizontalSwitch)
                {
                    movementCmp.Move(oppositeMoveDirection, moveSpeed, isRunning, 1f);
                    modelSpineCmp.Move(oppositeMoveDirection);
                }
                else
                {
                    movementCmp.Move(moveDirection, moveSpeed, isRunning, 0f);
                    modelSpineCmp.Move(moveDirection);
                }
            }
        }

        /// <summary>
        /// Each Spine event on the first jump track flips the phase. The direction is saved only on
        /// the flip that turns the switch on.
        /// </summary>
        private void OnHorizontalSwitch(Spine.TrackEntry trackEntry, Spine.SpineEventArgs eventArgs)
        {
            horizontalSwitch = !horizontalSwitch;
            if (horizontalSwitch)
            {
                oppositeMoveDirection = moveDirection;
            }
        }
        
        #endregion
    }
}
