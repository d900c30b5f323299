/*
 * Binds a data-defined ability to a single game event. The constructor loads the ability's
 * components from a key-value listener node, then subscribes one handler, chosen by the event
 * name, either to an event on the owning hero or to a map or chapter event on the game controller
 * or spawn manager. When that event fires, the handler resets state and copies the event payload
 * (units, position, damage, weapon or collider) into the ability. It then applies the ability's
 * effects and, for hero events only, raises Updated. Disposal detaches the map and chapter
 * handlers and clears Updated once, then clears effects.
 */
using System;
using KVLib;
using Virtlink;

namespace Rebellion.Abilities
{
    public class EventAbility : AbilityBase, IDisposable
    {
        /// <summary>
        /// Owning hero: its events are subscribed to, and it supplies the fallback caster, the
        /// auxiliary unit and the parameter reader.
        /// </summary>
        private Ability2 hero;
        private bool disposed = false;
        /// <summary>
        /// Raised after effects are applied for hero events only; map and chapter events never
        /// raise it. OnLoaded sets it to null, dropping every listener.
        /// </summary>
        public event Action Updated;
        public EventAbility(Ability2 owner, string PropertityName, KeyValue eventListener) : base(PropertityName, eventListener)
        {
            // The owner must be stored before OnAbilityNameSet runs, since every hero case in the
            // switch subscribes to an event on it.
            hero = owner;
            // A null listener node skips component loading, but the event subscription below still
            // happens.
            if (eventListener != null)
            {
                TargetResolver.LoadComponents(eventListener, AbilityEntries, this);
            }
            // The name passed to the base class also selects which event this ability reacts to.
            OnAbilityNameSet(PropertityName);
        }
        protected override void OnAbilityNameSet(string eventName)
        {
            // Exactly one subscription is made per name, through HandleEvent for hero events or
            // through the map and chapter handlers for the game controller and spawn manager. A
            // name that matches no case leaves the ability subscribed to nothing.
            switch (eventName)
            {
                case "OnDealDamage":
                    hero.Dodged += HandleEvent;
                    break;
                case "OnTakeDamage":
                    hero.ShieldBroken += HandleEvent;
                    break;
                case "OnIncomingDamage":
                    hero.Healed += HandleEvent;
                    break;
                case "OnSwordHitUnit":
                    hero.Refreshed += HandleEvent;
                    break;
                case "OnBulletHitObject":
                    hero.StackChanged += HandleEvent;
                    break;
                case "OnBulletHitUnit":
                    hero.Frozen += HandleEvent;
                    break;
                case "OnBulletHitUnitAfter":
                    hero.Slowed += HandleEvent;
                    break;
                case "OnHitByBullet":
                    hero.Burned += HandleEvent;
                    break;
                case "OnBulletLifeTimeUp":
                    hero.Attacking += HandleEvent;
                    break;
                case "OnBulletFinish":
                    hero.Spawned += HandleEvent;
                    break;
                case "OnWeaponFireBullet":
                    hero.Fired += HandleEvent;
                    break;
                case "OnFireBullet":
                    hero.Reloaded += HandleEvent;
                    break;
                case "OnGoldChange":
                    hero.Interacted += HandleEvent;
                    break;
                case "OnChangeWeapon":
                    hero.Collected += HandleEvent;
                    break;
                case "OnAttackStart":
                    hero.DamageTaken += HandleEvent;
                    break;
                case "OnAttackFinish":
                    hero.DamageDealt += HandleEvent;
                    break;
                case "OnAttackLanded":
                    hero.Killed += HandleEvent;
                    break;
                case "OnAttackLandedAfter":
                    hero.Revived += HandleEvent;
                    break;
                case "OnAttacked":
                    hero.CriticalHit += HandleEvent;
                    break;
                case "OnDeath":
                    hero.Exploded += HandleEvent;
                    break;
                case "OnUnitDestroy":
                    hero.Dispelled += HandleEvent;
                    break;
                case "OnAbilityExecute":
                    hero.Activated += HandleEvent;
                    break;
                case "OnKill":
                    hero.Stealthed += HandleEvent;
                    break;
                case "OnKillCreepTeam":
                    hero.Unstealthed += HandleEvent;
                    break;
                case "OnCreated":
                    hero.Started += HandleEvent;
                    break;
                case "OnDestroy":
                    hero.Removed += HandleEvent;
                    break;
                case "OnExpire":
                    hero.Expired += HandleEvent;
                    break;
                case "OnOrnamentChange":
                    hero.Reset += HandleEvent;
                    break;
                case "OnFireAroundBullet":
                    hero.Enabled += HandleEvent;
                    break;
                case "OnSummonUnit":
                    hero.Disabled += HandleEvent;
                    break;
                case "OnIntervalThink":
                    hero.Ticked += HandleEvent;
                    break;
                case "OnContactWithEnemy":
                    hero.Charged += HandleEvent;
                    break;
                case "OnContactWithFriend":
                    hero.Moved += HandleEvent;
                    break;
                case "OnArmorBecomeZero":
                    hero.Targeted += HandleEvent;
                    break;
                case "OnSelectPet":
                    hero.Untargeted += HandleEvent;
                    break;
                case "OnHeroAblilityAfter":
                    hero.Upgraded += HandleEvent;
                    break;
                case "OnHeroAblilityStart":
                    hero.Downgraded += HandleEvent;
                    break;
                case "OnMasterHurt":
                    hero.Equipped += HandleEvent;
                    break;
                case "OnMasterAbilityStartInCoolDown":
                    hero.Unequipped += HandleEvent;
                    break;
                case "OnReduceHealth":
                    hero.Bought += HandleEvent;
                    break;
                case "OnRecoverHealth":
                    hero.Sold += HandleEvent;
                    break;
                case "OnContactKillEvent":
                    hero.Opened += HandleEvent;
                    break;
                case "OnClearMap":
                    // The next six cases subscribe to singletons rather than the hero; these are
                    // the subscriptions that OnLoaded later removes.
                    UnitSpawnMgr.Instance.CreepsCleared += HandleMapEvent;
                    break;
                case "OnEnterMap":
                    GameController.Instance.MapEntered += HandleMapEvent;
                    break;
                case "OnEnterBossMap":
                    GameController.Instance.BossMapEntered += HandleMapEvent;
                    break;
                case "OnEnterChapter":
                    GameController.Instance.ChapterEntered += HandleChapterEvent;
                    break;
                case "OnClearChapter":
                    GameController.Instance.ChapterCleared += HandleChapterEvent;
                    break;
                case "OnPassBigMap":
                    GameController.Instance.BossChapterCleared += HandleMapEvent;
                    break;
                case "OnReduceArmor":
                    hero.Closed += HandleEvent;
                    break;
                case "OnRecoverArmor":
                    hero.Picked += HandleEvent;
                    break;
                case "OnFullArmor":
                    hero.Dropped += HandleEvent;
                    break;
                case "OnBuyGoods":
                    hero.Stunned += HandleEvent;
                    break;
                case "OnEnterStealth":
                    hero.Poisoned += HandleEvent;
                    break;
                case "OnEnterAura":
                    hero.Gained += HandleEvent;
                    break;
                case "OnExitAura":
                    hero.Lost += HandleEvent;
                    break;
                case "OnBodyAuraDamageModify":
                    hero.Consumed += HandleEvent;
                    break;
                case "OnSetOwner":
                    hero.Absorbed += HandleEvent;
                    break;
                case "OnRemoveOwner":
                    hero.Splashed += HandleEvent;
                    break;
            }
        }

        /// <summary>
        /// Used as the teardown step by Dispose2. It registers this ability as the hero's event
        /// owner, then removes the map and chapter handlers.
        /// </summary>
        protected override void OnLoaded()
        {
            hero.SetEventOwner(this);
            if (GameController.Instance != null)
            {
                // Removing a delegate that was never added is a no-op in C#, so all six removals
                // can run whatever name was chosen.
                UnitSpawnMgr.Instance.CreepsCleared -= HandleMapEvent;
                GameController.Instance.MapEntered -= HandleMapEvent;
                GameController.Instance.BossMapEntered -= HandleMapEvent;
                GameController.Instance.ChapterEntered -= HandleChapterEvent;
                GameController.Instance.ChapterCleared -= HandleChapterEvent;
                GameController.Instance.BossChapterCleared -= HandleMapEvent;
            }
            // Clearing the event drops every external listener at once.
            Updated = null;
        }

        /// <summary>
        /// Effects read their parameters through the hero's modifier host, not through this
        /// ability.
        /// </summary>
        public override Ability3 GetParamReader()
        {
            return hero.GetModifierHost();
        }
        public Ability2 GetHero() { return hero; }
        /// <summary>
        /// A caster set on this ability wins; otherwise the hero's caster is used. For example,
        /// with CasterUnit null, the caster comes from hero.GetCaster().
        /// </summary>
        public override Unit2 GetCasterUnit()
        {
            if (CasterUnit != null)
            {
                return CasterUnit;
            }
            return hero.GetCaster();
        }
        public override Unit2 GetTargetUnit()
        {
            return TargetUnit;
        }
        public override Unit2 GetAuxUnit()
        {
            return hero.GetAffectedUnit();
        }

        /// <summary>
        /// 統合事件的處理入口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleEvent(object sender, EventArgs args)
        {
            ResetState();
            // Dispatches on the runtime type of args. For example, DamageEventArgs goes to
            // HandleDamageEvent, which sets the target unit and the "Damage" value.
            TypeSwitch.On<EventArgs>(args)
            .Case<UnitEventArgs>(HandleUnitEvent)
            .Case<PositionEventArgs>(HandlePositionEvent)
            .Case<DamageEventArgs>(HandleDamageEvent)
            .Case<ItemEventArgs>(HandleItemEvent)
            .Case<AttackEventArgs>(HandleAttackEvent)
            .Case<ColliderEventArgs>(HandleColliderEvent);
            // ApplyEffects runs only after the payload has been copied in, so effects see this
            // event's units, position and stored values.
            ApplyEffects();
            // Null-conditional, so an ability with no listeners raises nothing.
            Updated?.Invoke();
        }

        /// <summary>
        /// Map events carry no payload, so effects run on the state left by ResetState alone.
        /// </summary>
        private void HandleMapEvent()
        {
            ResetState();
            ApplyEffects();
        }

        /// <summary>
        /// The chapter and stage numbers are received, but nothing in this handler reads them.
        /// </summary>
        private void HandleChapterEvent(int chapter, int stage)
        {
            ResetState();
            ApplyEffects();
        }

        /// <summary>
        /// The disposed flag makes the unsubscribe step in OnLoaded run at most once, whether
        /// reached from Dispose or from the finalizer.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                OnLoaded();
                disposed = true;
            }
            // Sits outside the flag check, so ClearEffects runs on every call, including repeated
            // Dispose calls.
            ClearEffects();
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~EventAbility()
        {
            Dispose2(false);
        }

        public void Dispose()
        {
            Dispose2(true);
            // After an explicit dispose, this stops the finalizer from calling Dispose2 again.
            GC.SuppressFinalize(this);
        }

        #region 事件處理函式

        private void HandleUnitEvent(UnitEventArgs unitEvent)
        {
            // A bullet is recorded both as the target and as the last unit; any other unit kind
            // only becomes the target.
            if (unitEvent.Unit.Kind == UnitKind2.Bullet)
            {
                SetTargetUnit(unitEvent.Unit);
                SetLastUnit(unitEvent.Unit);
            }
            else
            {
                SetTargetUnit(unitEvent.Unit);
            }
        }

        private void HandlePositionEvent(PositionEventArgs positionEvent)
        {
            SetTargetPosition(positionEvent.Position);
        }

        /// <summary>
        /// Damage events pair the affected unit with the amount, which is stored under "Damage" for
        /// effects to read.
        /// </summary>
        private void HandleDamageEvent(DamageEventArgs damageEvent)
        {
            SetTargetUnit(damageEvent.Unit);
            ModifierStore.Set("Damage", damageEvent.Damage);

        }

        /// <summary>
        /// The item is stored under the "Weapon" key, and no unit or position is set for this case.
        /// </summary>
        private void HandleItemEvent(ItemEventArgs itemEvent)
        {
            ModifierStore.Set("Weapon", itemEvent.Item);
        }

        /// <summary>
        /// Splits the attack across three slots: the source becomes the target unit, the attack's
        /// target becomes the last unit, and the impact point becomes the target position. The
        /// damage is then stored under "Damage".
        /// </summary>
        private void HandleAttackEvent(AttackEventArgs attackEvent)
        {
            SetTargetUnit(attackEvent.Source);
            SetLastUnit(attackEvent.Target);
            SetTargetPosition(attackEvent.Point);
            ModifierStore.Set("Damage", attackEvent.Damage);
        }

        /// <summary>
        /// A collision sets no target unit. The hit unit goes to the last-unit slot, the contact
        /// point to the target position, and the collider is stored under "Collider".
        /// </summary>
        private void HandleColliderEvent(ColliderEventArgs colliderEvent)
        {
            SetLastUnit(colliderEvent.Target);
            SetTargetPosition(colliderEvent.HitPoint);
            ModifierStore.Set("Collider", colliderEvent.Collider);
        }
        #endregion
    }
}
