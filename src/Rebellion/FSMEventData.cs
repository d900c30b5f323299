/*
 * Defines the payload types that travel with state-machine events. A StateEvent pairs an event
 * kind with an optional EventData. Each state's CanEnter downcasts that EventData with as to the
 * subclass it expects: PlayAnimData for idle, DamageEventData for hurt, MoveEventData for walk and
 * CallbackEventData for wake. A few preset events and a default PlayAnimData are provided as
 * shared static fields.
 */
using UnityEngine;
using Rebellion.Abilities;

namespace Rebellion
{
    /// <summary>
    /// Empty base so that any payload can pass through StateMachine.HandleEvent as a single
    /// parameter type.
    /// </summary>
    public class EventData
    {

        public EventData() { }
    }

    public class StateFlagData : EventData
    {
        public bool IsForced;
        public bool PlayAnim;
    }

    public class StateEvent
    {
        public StateEvent2 Kind;
        public EventData Data;

        public StateEvent(StateEvent2 kind)
        {
            Kind = kind;
        }

        public StateEvent(StateEvent2 kind, EventData data)
        {
            Kind = kind;
            Data = data;
        }

        /// <summary>
        /// Each preset event is one shared instance, so a change to its Data is seen by every user;
        /// DieEvent and CastAbilityEvent leave Data null.
        /// </summary>
        public static StateEvent IdleEvent = new StateEvent(StateEvent2.Idle, new PlayAnimData { PlayAnim = true });
        public static StateEvent AttackEvent = new StateEvent(StateEvent2.Attack, new AttackEventData());
        public static StateEvent DieEvent = new StateEvent(StateEvent2.Die);
        public static StateEvent CastAbilityEvent = new StateEvent(StateEvent2.CastAbility);
    }

    public class MoveEventData : EventData
    {
        public Vector2 Direction;
        public float Speed;
        public bool IsRunning;

        /// <summary>
        /// The _targetPos argument is stored in Direction, which WalkState copies into its target
        /// position.
        /// </summary>
        public MoveEventData(Vector2 _targetPos, float _moveSpeed, bool _moveInterp)
        {
            Direction = _targetPos;
            Speed = _moveSpeed;
            IsRunning = _moveInterp;
        }
    }
    
    public class CastEventData : EventData
    {
        public float Speed;
        public float Duration;
        public System.Action<bool> OnComplete;
        public CastEventData(float _moveSpeed, float _movetime, System.Action<bool> _successCallback)
        {
            Speed = _moveSpeed;
            Duration = _movetime;
            OnComplete = _successCallback;
        }
    }

    public class PlayAnimData : EventData
    {
        public bool PlayAnim;

        public PlayAnimData()
        {
        }
        /// <summary>
        /// Shared instance with PlayAnim true; HurtState and WakeState pass it when they request
        /// Idle so that the idle animation plays.
        /// </summary>
        public static PlayAnimData Default = new PlayAnimData { PlayAnim = true };
    }

    public class CallbackEventData : EventData
    {
        public bool PlayAnim;
        public System.Action<bool> OnComplete;
    }

    public class AnimationEventData : EventData
    {
        public string AnimationName;
        public float Duration;
        public System.Action<bool> OnComplete;
        public System.Action OnFinish;
        public bool Loop;

        /// <summary>
        /// Loop is false unless it is passed explicitly.
        /// </summary>
        public AnimationEventData(string _animationName, float _duration, System.Action<bool> _successCallback, System.Action _finishActCallback, bool _loop = false)
        {
            AnimationName = _animationName;
            Duration = _duration;
            OnComplete = _successCallback;
            OnFinish = _finishActCallback;
            Loop = _loop;
        }
    }

    public class DamageEventData : EventData
    {
        public Unit2 Source;
        public DamageInfo HitInfo;
        public bool IsHeavy;
        
    }

    public class AttackEventData : EventData
    {
        public int Damage;

        public AttackEventData() {}
    }

    public class KnockbackEventData : EventData
    {
        public DamageInfo HitInfo;
        public Unit2 Target;
    }

    public class AbilityEventData : EventData
    {
        public Ability3 Skill;
        public Unit2 Caster;
        public Vector2 TargetPoint;
    }
}
