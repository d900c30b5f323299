/*
 * Wires an ability's configured behavior entries to one of its lifecycle or cast events, chosen by
 * the configuration name. When the subscribed event fires, AbilityBinding clears its per-event
 * state and copies units, positions and values from the event arguments into it. It then applies
 * its effects, so the behaviors loaded in the constructor run against that event's data. Dispose
 * (or the finalizer) unregisters the binding from the ability once and clears effects.
 */
using System;
using KVLib;
using UnityEngine;
using Virtlink;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Binds configured ability behaviors to the events of an ability.
    /// </summary>
    public class AbilityBinding : AbilityBase, IDisposable
    {

        /// <summary>
        /// Ability whose events this binding subscribes to. It also backs GetParamReader, the
        /// fallback caster and the aux unit.
        /// </summary>
        private Ability3 mCaster;

        /// <summary>
        /// Set after the first release so that unregistering from mCaster happens only once, even
        /// if both Dispose and the finalizer run.
        /// </summary>
        private bool mDisposed;

        /// <summary>
        /// Construct ability instance from configuration.
        /// </summary>
        /// <param name="caster">Ability whose events trigger the behaviors</param>
        /// <param name="name">Ability configuration name</param>
        /// <param name="cfg">Ability configuration</param>
        public AbilityBinding(Ability3 caster, string name, KeyValue cfg): base(name, cfg)
        {
            // Must be assigned before OnAbilityNameSet runs below, because every subscription in
            // that method goes through mCaster.
            mCaster = caster;
            if (cfg != null)
            {
                // Each child of cfg becomes a behavior in AbilityEntries; a null cfg leaves the
                // list as it is and the binding still subscribes.
                TargetResolver.LoadComponents(cfg, AbilityEntries, this);
            }
            
            OnAbilityNameSet(name);
        }

        /// <summary>
        /// Subscribe to the ability event named by the configuration name.
        /// </summary>
        /// <param name="name">Ability configuration name</param>
        protected override void OnAbilityNameSet(string name)
        {
            // Only one event is subscribed per binding, and the name must match exactly. An
            // unknown name subscribes to nothing, so the binding never fires.
            switch (name)
            {
                case "OnAbilityCreate":
                    mCaster.Initialized += OnLegacyAbilityEventCallBack;
                    break;
                case "OnAbilityDestory":
                    mCaster.Disposing += OnLegacyAbilityEventCallBack;
                    break;
                case "OnAbilityExecute":
                    // The caster's target mode picks the event, checked in the order no-target,
                    // unit, point. If none of the three holds, OnAbilityExecute subscribes to
                    // nothing.
                    if (mCaster.IsNoTarget())
                    {
                        mCaster.CastStarted += OnLegacyAbilityEventCallBack;
                    }
                    else if (mCaster.IsUnitTarget())
                    {
                        mCaster.UnitCastStarted += OnLegacyAbilityEventCallBack;
                    }
                    else if (mCaster.IsPointTarget())
                    {
                        mCaster.PointCastStarted += OnLegacyAbilityEventCallBack;
                    }
                    break;
                case "OnAbilityStart":
                    if (mCaster.IsNoTarget())
                    {
                        mCaster.CastExecuted += OnLegacyAbilityEventCallBack;
                    }
                    else if (mCaster.IsUnitTarget())
                    {
                        mCaster.UnitCastExecuted += OnLegacyAbilityEventCallBack;
                    }
                    else if (mCaster.IsPointTarget())
                    {
                        mCaster.PointCastExecuted += OnLegacyAbilityEventCallBack;
                    }
                    break;
                case "OnAbilityCastAnimationComplete":
                    mCaster.CastFinished += OnLegacyAbilityEventCallBack;
                    break;
                case "OnAbilityStartInCoolDown":
                    mCaster.CastOnCooldown += OnLegacyAbilityEventCallBack;
                    break;
                case "OnAttackStart":
                    mCaster.UnitCastEnded += OnLegacyAbilityEventCallBack;
                    break;
                case "OnAttackFinish":
                    mCaster.UnitCastCanceled += OnLegacyAbilityEventCallBack;
                    break;
                case "OnWeaponFireBullet":
                    mCaster.UnitCastPrepared += OnLegacyAbilityEventCallBack;
                    break;
                case "OnFireBullet":
                    mCaster.UnitCastApproved += OnLegacyAbilityEventCallBack;
                    break;
            }
        }

        /// <summary>
        /// Unregister this binding from the ability.
        /// </summary>
        protected override void OnLoaded()
        {
            // Detaches this binding from mCaster; ReleaseResources calls this during disposal.
            mCaster.UnregisterListener(this);
        }

        /// <summary>
        /// Get the bound ability.
        /// </summary>
        public override Ability3 GetParamReader()
        {
            return mCaster;
        }

        /// <summary>
        /// Get caster.
        /// </summary>
        public override Unit2 GetCasterUnit()
        {
            // An explicitly set CasterUnit takes precedence; otherwise the ability's own caster is
            // used.
            if (CasterUnit != null)
            {
                return CasterUnit;
            }
            return mCaster.GetCaster();
        }

        /// <summary>
        /// Get current target.
        /// </summary>
        public override Unit2 GetTargetUnit()
        {
            return TargetUnit;
        }

        /// <summary>
        /// Get ability owner.
        /// </summary>
        public override Unit2 GetAuxUnit()
        {
            return mCaster.GetSourceUnit();
        }

        /// <summary>
        /// Common triggered callback for all events' triggered event with standard arg.
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="arg">Event arg</param>
        private void OnLegacyAbilityEventCallBack(object sender, EventArgs arg)
        {
            // State is reset before the matching handler below copies in this event's data.
            // ApplyEffects runs last, so effects see only values from this event. If arg matches
            // none of the cases, effects still run on the reset state.
            ResetState();
            TypeSwitch.On<EventArgs>(arg)
                .Case<UnitEventArgs>(new Action<UnitEventArgs>(OnLegacyEventExecuteHandle))

                .Case<PositionEventArgs>(new Action<PositionEventArgs>(OnLegacyEventSkillExecuteHandle))

                .Case<DamageEventArgs>(new Action<DamageEventArgs>(OnLegacyEventDamageHandle))

                .Case<ItemEventArgs>(new Action<ItemEventArgs>(OnLegacyEventIntHandle))

                .Case<AttackEventArgs>(new Action<AttackEventArgs>(OnLegacyEventAttackHandle))

                .Case<ColliderEventArgs>(new Action<ColliderEventArgs>(OnLegacyEventColliderHandle));
            ApplyEffects();
        }

        protected virtual void ReleaseResources(bool disposing)
        {
            // Unregistering is guarded so it runs at most once; ClearEffects runs on every call.
            if (!mDisposed)
            {
                OnLoaded();
                mDisposed = true;
            }
            ClearEffects();
        }

        ~AbilityBinding()
        {
            // Finalizer path: performs the same release as Dispose.
            ReleaseResources(false);
        }

        public void Dispose()
        {
            ReleaseResources(true);
            // The release above already happened, so the finalizer is suppressed and does not
            // repeat it.
            GC.SuppressFinalize(this);
        }

        private void OnLegacyEventExecuteHandle(UnitEventArgs arg)
        {
            // A bullet unit is also recorded as the last unit, which "BULLET" target and center
            // lookups read; every unit becomes the target.
            if (arg.Unit.Kind == UnitKind2.Bullet)
            {
                SetLastUnit(arg.Unit);
            }
            SetTargetUnit(arg.Unit);
        }
        private void OnLegacyEventSkillExecuteHandle(PositionEventArgs arg)
        {

            SetTargetPosition(arg.Position);
        }

        private void OnLegacyEventDamageHandle(DamageEventArgs arg)
        {
            SetTargetUnit(arg.Unit);
            ModifierStore.Set("Damage", arg.Damage);
        }

        private void OnLegacyEventIntHandle(ItemEventArgs arg)
        {
            ModifierStore.Set("Weapon", arg.Item);
        }

        private void OnLegacyEventAttackHandle(AttackEventArgs arg)
        {
            // For attacks, the source becomes the target unit and the attacked unit becomes the
            // last unit, alongside the point and damage.
            SetTargetUnit(arg.Source);
            SetLastUnit(arg.Target);
            SetTargetPosition(arg.Point);
            ModifierStore.Set("Damage", arg.Damage);
        }

        private void OnLegacyEventColliderHandle(ColliderEventArgs arg)
        {
            // The hit unit is stored as the last unit and the hit point as the target position.
            SetLastUnit(arg.Target);
            SetTargetPosition(arg.HitPoint);
            ModifierStore.Set("Collider", arg.Collider);
        }
    }
}
