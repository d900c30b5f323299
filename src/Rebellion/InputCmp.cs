/*
 * Front end for commanding a unit that turns each request into an event for the unit's state
 * machine. When EnableInput is false, every request does nothing and returns false or nothing.
 * Attack, Move, Stand and Idle always go to the state machine. The ability casts fall back to
 * casting directly on the ability when the unit has no state machine. Move also notifies
 * MoveRequested subscribers.
 */
using System;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
    public class InputCmp : UnitComponent
    {
        public bool EnableInput = true;

        protected StateMachineCmp stateMachine;
        protected bool hasStateMachine;
        /// <summary>
        /// Raised on every enabled Move, whether or not the state machine handled it.
        /// </summary>
        public event Action<Vector2> MoveRequested;

        protected override void Awake()
        {
            base.Awake();
            stateMachine = GetComponent<StateMachineCmp>();
            hasStateMachine = stateMachine != null;
        }

        public bool Attack(int damage = 0)
        {
            if (!EnableInput)
            {
                return false;
            }
            
            // Returns whether the state machine accepted the attack; damage defaults to 0.
            return stateMachine.HandleEvent(StateEvent2.Attack, new AttackEventData
            {
                Damage = damage,
            });
        }
        
        public bool Move(Vector2 direction)
        {
            if (!EnableInput)
            {
                return false;
            }
            
            var handled = stateMachine.HandleMovementEvent(StateEvent2.Move, new MoveEventData(direction, -1f, true));
            // Listeners hear the direction only after the state machine has processed the move.
            MoveRequested?.Invoke(direction);
            return handled;
        }

        public bool Stand()
        {
            if (!EnableInput)
            {
                return false;
            }
            return stateMachine.HandleStandEvent(PlayAnimData.Default);    
        }
        
        public bool Idle()
        {
            if (!EnableInput)
            {
                return false;
            }
            return stateMachine.HandleEvent(StateEvent2.Idle, PlayAnimData.Default);
        }

        /// <summary>
        /// With a state machine, the cast is sent as a CastAbility event so it passes through the
        /// unit's states. Otherwise the ability casts immediately.
        /// </summary>
        public void CastAbilityNoTarget(Ability3 ability)
        {
            if (!EnableInput)
            {
                return;
            }

            if (hasStateMachine)
            {
                stateMachine.HandleEvent(StateEvent2.CastAbility, new AbilityEventData
                {
                    Skill = ability,
                });
            }
            else
            {
                ability.CastNoTarget();
            }
        }

        /// <summary>
        /// The target unit travels in the event data. Without a state machine, CastOnUnit is called
        /// on it directly.
        /// </summary>
        public void CastAbilityOnTarget(Ability3 ability, Unit2 target)
        {
            if (!EnableInput)
            {
                return;
            }

            if (hasStateMachine)
            {
                stateMachine.HandleEvent(StateEvent2.CastAbility, new AbilityEventData
                {
                    Skill = ability,
                    Caster = target,
                });
            }
            else
            {
                ability.CastOnUnit(target);
            }
        }

        /// <summary>
        /// The position travels as the event's target point. Without a state machine, CastAtPoint
        /// is used directly.
        /// </summary>
        public void CastAbilityOnPosition(Ability3 ability, Vector3 position)
        {
            if (!EnableInput)
            {
                return;
            }

            if (hasStateMachine)
            {
                stateMachine.HandleEvent(StateEvent2.CastAbility, new AbilityEventData
                {
                    Skill = ability,
                    TargetPoint = position,
                });
            }
            else
            {
                ability.CastAtPoint(position);
            }
        }
    }
}
