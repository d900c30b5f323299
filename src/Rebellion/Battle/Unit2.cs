using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.Battle
{
    public delegate void ActionCallback();

    /// <summary>
    /// Anything of the battle simulation that Prefab shows.
    /// </summary>
    public class Entity
    {
        public string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }

    /// <summary>
    /// A unit of the fixed-step battle: its kind, position, health and its own timeline of
    /// scheduled actions, which GameState.Scheduler steps from its creation until it dies.
    /// </summary>
    public class Unit2 : Entity
    {
        public UnitKind Kind;
        public Vector32 DefaultPose = Vector32.Zero;
        public Vector32 PreviousPose = Vector32.Zero;
        /// <summary>
        /// The pose shown between the last two steps, set by Render.
        /// </summary>
        public Vector32 RenderPose = Vector32.Zero;
        public bool IsDead;
        public bool IsFrozen;
        public GameObject View;
        protected ActionTimeline timeline = new ActionTimeline();

        /// <summary>
        /// The unit's timeline runs in the battle's scheduler from its creation until it dies.
        /// </summary>
        public Unit2()
        {
            GameState.Scheduler.AddEvent(timeline);
        }

        /// <summary>
        /// Starts a moving unit's interpolation from where it stands.
        /// </summary>
        public void StartInterpolation()
        {
            StorePreviousState();
            RenderPose = DefaultPose;
        }

        public void Notify(string prefabPath, Unit2 unit)
        {
            View = Prefab.Create(prefabPath, unit);
        }

        public void StorePreviousState()
        {
            PreviousPose = DefaultPose;
        }

        public void Render(float interpolation)
        {
            RenderPose = Vector32.Lerp(PreviousPose, DefaultPose, Fixed.Create(interpolation));
        }

        /// <summary>
        /// Moves the unit from one pose to another over the duration, then calls back.
        /// </summary>
        public void FireProjectile(Vector32 from, Vector32 to, Fixed duration, ActionCallback callback)
        {
            Projectile2 move = new Projectile2();
            move.InitData(this, from, to, duration, callback);
            timeline.AddAction(move);
        }

        public virtual void Die()
        {
            IsDead = true;
            GameState.Scheduler.RemoveEvent(timeline);
            RemoveFromRegistry();
        }

        /// <summary>
        /// A dead unit leaves the battle's lists.
        /// </summary>
        public void RemoveFromRegistry()
        {
            if (!IsDead)
            {
                return;
            }
            GameState.Bullets.Remove(this as Projectile);
            GameState.Towers.Remove(this as Tower2);
            GameState.Soldiers.Remove(this as Soldier2);
        }
    }

    /// <summary>
    /// A tower or a soldier: health, armour, range, a state machine and the units tied to it.
    /// </summary>
    public class Building : Unit2
    {
        protected StateMachine stateMachine;
        public Building Parent;
        public Fixed AttackRange = Fixed.Zero;
        public Fixed SellPrice = Fixed.Zero;
        public bool IsLocked;
        public string Animation;
        public List<Unit2> FrozenUnits = new List<Unit2>();
        private Fixed health = Fixed.Zero;
        private Fixed armor = Fixed.Zero;
        private readonly List<Building> deathListeners = new List<Building>();
        private readonly List<Building> dependents = new List<Building>();

        public Fixed Health
        {
            get { return health; }
        }

        public void ChangeState(StateId state)
        {
            ChangeState(state, Fixed.Zero);
        }

        public void ChangeState(StateId state, Fixed duration)
        {
            stateMachine.ChangeState(state, duration);
        }

        public void SetStateImmediate(StateId state)
        {
            ChangeState(state);
        }

        /// <summary>
        /// Calls back after the delay; the tag lets PushPhase cancel it.
        /// </summary>
        public void ScheduleAction(Fixed delay, ActionCallback callback, string tag)
        {
            DelayedAction action = new DelayedAction();
            action.InitData(delay, callback);
            action.SetTag(tag);
            timeline.AddAction(action);
        }

        public void PushPhase(string tag)
        {
            timeline.RemoveByTag(tag);
        }

        public void PlayAnimation(string animation)
        {
            Animation = animation;
        }

        public virtual void SetPosition(Vector32 position)
        {
            DefaultPose = position;
        }

        public virtual void OnTick()
        {
        }

        public virtual void OnAttack()
        {
        }

        public void SetArmor(Fixed value)
        {
            armor = value;
        }

        public Fixed GetArmor()
        {
            return armor;
        }

        public void ResetHealth(Fixed value)
        {
            health = value;
        }

        /// <summary>
        /// A unit whose health runs out is marked dead; DieIfDead then removes it.
        /// </summary>
        public void TakeDamage(Fixed damage, bool critical)
        {
            health = Fixed.Subtract(health, damage);
            if (Fixed.NotGreater(health, Fixed.Zero))
            {
                IsDead = true;
            }
        }

        public void AddFrozenUnit(Unit2 unit)
        {
            FrozenUnits.Add(unit);
        }

        public void AddDeathListener(Building unit)
        {
            deathListeners.Add(unit);
        }

        public void AddDependent(Building unit)
        {
            dependents.Add(unit);
        }

        public void DieIfDead()
        {
            if (IsDead)
            {
                Die();
            }
        }

        /// <summary>
        /// The units that depend on this one lose it as their target and go back to standing.
        /// </summary>
        public override void Die()
        {
            base.Die();
            for (int i = 0; i < dependents.Count; i++)
            {
                Building dependent = dependents[i];
                if (dependent.Parent == this)
                {
                    dependent.Parent = null;
                    dependent.ChangeState(StateId.TowerStandState);
                }
            }
            dependents.Clear();
        }
    }
}
