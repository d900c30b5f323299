/*
 * Drives one weapon object. Awake caches the sibling components that receive aim, target, equip
 * and unequip calls. Init binds the WeaponItem data and owner and subscribes to the owner's death.
 * Attack fires one shot or a burst, returns a promise and starts the cooldown. Init must run
 * before Attack, IsCoolingDown or the debug menu, because they read _props and _heroLevelCmp,
 * which Init sets. Cooldown lives in the item's CD field; this class only sets it and tests it for
 * nonzero.
 */
using System;
using System.Collections;
using Promises;
using UnityEngine;

namespace Rebellion.Item
{
    [RequireComponent(typeof(WeaponDamageCmp))]
    public sealed class WeaponController : MonoBehaviour {
        private WeaponItem _props;
        private IWeaponAttack _weaponAnimationController;
        private AnimationPlayer _weaponAnimEScript;
        private bool _hasAnimationEventScript;
        private EquipComponent[] _weaponEquipComponents;

        private IUnequipListener[] _weaponUnequipComponents;
        private bool _factToggledFlip;
        private IAimable[] _rotationNotify;
        private ITargetListener[] _findTargetNotify;
        private IAimProvider[] _loseTargetNotify;
        private AttackSpeedStat _heroLevelCmp;
        /// <summary>
        /// Resolves the pending burst promise and then clears itself; Unequip invokes it so a
        /// burst's caller is not left waiting.
        /// </summary>
        private Action onInterruptChain;
        /// <summary>
        /// Raised by OnToggleFlip and OnToggleRotation with the sorting layer name and the up flag
        /// passed through unchanged.
        /// </summary>
        public event Action<string, bool> FlipToggled;
        public event Action<string, bool> RotationToggled;
        
        public WeaponItem Data
        {
            get => _props;
            set => _props = value;
        }

        /// <summary>
        /// Fixed in Awake by whether an AnimationPlayer sits on the same object.
        /// </summary>
        public bool HasAnimation => _hasAnimationEventScript;
        /// <summary>
        /// Cooling down while CD is nonzero. Setting true stores the interval scaled by
        /// attack speed: AttackInterval 2 at speed 1.25 gives 1.6.
        /// </summary>
        public bool IsCoolingDown {
            get => _props.CD != 0;
            set {
                // Reads _heroLevelCmp, so it needs Init to have run first.
                _props.CD = value ? (_props.AttackInterval / _heroLevelCmp.Value) : 0;
            }
        }

        public Unit2 Owner
        {
            get => _props.Owner;
            set => _props.Owner = value;
        }
        
        private void Awake()
        {
            Singleton<InstanceIdRegistry>.Instance.AddItem(this);
            // Components are looked up once here, so components added after Awake receive no
            // notifications.
            _weaponAnimationController = GetComponent<IWeaponAttack>();
            _weaponAnimEScript = GetComponent<AnimationPlayer>();
            _hasAnimationEventScript = _weaponAnimEScript != null;
            _weaponEquipComponents = GetComponents<EquipComponent>();
            _weaponUnequipComponents = GetComponents<IUnequipListener>();
            _rotationNotify = GetComponents<IAimable>();
            _findTargetNotify = GetComponents<ITargetListener>();
            _loseTargetNotify = GetComponents<IAimProvider>();
        }

        private void OnDestroy()
        {
            Singleton<InstanceIdRegistry>.Instance.RemoveItem(GetInstanceID());
        }

        /// <summary>
        /// Stamps the owner and this object's instance id onto the item data, then hands the data
        /// to every IChargeable component. Unequip removes the death subscription.
        /// </summary>
        public void Init(WeaponItem props, Unit2 owner)
        {
            _props = props;
            _props.Owner = owner;
            _props.InstanceId = GetInstanceID();
            foreach (var effectComponent in GetComponents<IChargeable>())
            {
                effectComponent.Init(props, owner);
            }

            owner.GetSceneComponent<DeathComponent>().Died += OnOwnerDie;
            _heroLevelCmp = owner.FindComponent<AttackSpeedStat>();
        }

        /// <summary>
        /// Death listeners are fetched on each death rather than cached in Awake.
        /// </summary>
        private void OnOwnerDie(Unit2 owner) {
            foreach (var comp in GetComponents<IOwnerDeathListener>()) {
                comp.OnOwnerDie(owner);
            }
        }
        
        /// <summary>
        /// The promise resolves false when cooling down, when a burst cannot start, or when no
        /// animation promise exists. Otherwise a single shot returns the animation's promise, and a
        /// burst resolves with HasAnimation once its chain ends.
        /// </summary>
        public IPromise<bool> Attack(Action<int> attackBegin, Action<int> attackEnd)
        {
            // Returns before touching CD, so an attack attempt during cooldown does not restart
            // it.
            if (IsCoolingDown)
            {
                var resolved = new Promise2<bool>();
                resolved.Resolve(false);
                return resolved;
            }

            IPromise<bool> deferred = null;
            // ContinuousFireChance is a percentage. At 100 every multi-shot weapon bursts; at 0 a burst
            // happens only on a roll of exactly 0.
            if (_props.ContinuousFireCount > 1 && _props.ContinuousFireChance >= UnityEngine.Random.Range(0.0f, 100.0f))
            {
                var promise = new Promise2<bool>();
                // StartCoroutine cannot run on an inactive object, so the promise resolves false
                // at once.
                if (gameObject.activeInHierarchy)
                {
                    // With ContinuousFireInterval 0, AttackInterval 2, speed 1.25 and 4 shots: 2 /
                    // 1.25 = 1.6, then 1.6 / 8 = 0.2 s, so the shots fill half of the 1.6 s
                    // cooldown.
                    var interval = _props.ContinuousFireInterval > 0 ? _props.ContinuousFireInterval : _props.AttackInterval / _heroLevelCmp.Value / (2 * _props.ContinuousFireCount);
                    onInterruptChain = () =>
                    {
                        promise.Resolve(HasAnimation);
                        onInterruptChain = null;
                    };
                    StartCoroutine(BurstAttack(_props.ContinuousFireCount, interval, attackBegin, attackEnd, onInterruptChain));
                }
                else
                {
                    promise.Resolve(false);
                }
              
                deferred = promise;
            }
            else
            {
                // A single shot passes index 0; burst shots pass the remaining count instead.
                attackBegin?.Invoke(0);
                Action attack;

                // Heroes use loop-or-play sound and creeps a one-shot attack sound; other owner
                // kinds attack silently.
                void attack2() {
                    if(_props.Owner.Kind == UnitKind2.Hero) {
                        Singleton<SoundManager>.Instance.StartLoopOrPlay(_props.Id, transform.position);
                    }else if(_props.Owner.Kind == UnitKind2.Creep) {
                        Singleton<SoundManager>.Instance.PlayAttack(_props.Id, transform.position, 0);
                    }
                    _weaponAnimationController.OnAttack();
                    attackEnd?.Invoke(0);
                }

                attack = attack2;
                // With an animation, the attack runs from the animation's finish callback, which
                // is given the scaled attack interval; without one, it runs at once.
                if (HasAnimation)
                    deferred = PlayAnimation(attack, _props.AttackInterval / _heroLevelCmp.Value); //播放攻击动作
                else
                    attack(); //如果不能播放动画武器直接执行攻击事件
                // Ensures the caller always gets a promise, even when PlayAnimation returns null.
                if (deferred == null)
                {
                    var promise = new Promise2<bool>();
                    promise.Resolve(false);
                    deferred = promise;
                }
            }

            // Also set after a burst is started or refused, so cooldown counts from the first
            // shot.
            IsCoolingDown = true;
            return deferred;
        }

        //硬直的子弹射击
        private IEnumerator BurstAttack(int burstTimes, float interval, Action<int> attackBegin, Action<int> attackEnd,
            Action chainInterrupt)
        {
            // Keeps only the last shot's animation promise; earlier shots are not awaited.
            IPromise<bool> promise = null;
            while (burstTimes > 0)
            {
                // burstTimes counts down, so a 3-shot burst passes 3, 2, 1 to attackBegin.
                attackBegin?.Invoke(burstTimes);
                Action shootBullet;

                void attack()
                {
                    if(_props.Owner.Kind == UnitKind2.Hero) {
                        Singleton<SoundManager>.Instance.StartLoopOrPlay(_props.Id, transform.position);
                    }else if(_props.Owner.Kind == UnitKind2.Creep) {
                        Singleton<SoundManager>.Instance.PlayAttack(_props.Id, transform.position, 0);
                    }
                    _weaponAnimationController.OnAttack();
                    attackEnd?.Invoke(burstTimes);
                }

                shootBullet = attack;
                if (HasAnimation)
                {
                    promise = PlayAnimation(shootBullet, interval);
                }
                else
                {
                    shootBullet();
                }

                --burstTimes;
                // The wait also follows the last shot before the chain ends.
                yield return new WaitForSeconds(interval);
            }

            // Ends the chain after the last animation finishes, or at once when no animation ran.
            if (promise != null)
                promise.Then(done => chainInterrupt?.Invoke());
            else
                chainInterrupt?.Invoke();
        }
        
        /// <summary>
        /// Returns null when there is no AnimationPlayer; Attack replaces that null with a false
        /// promise.
        /// </summary>
        public IPromise<bool> PlayAnimation(Action onFinishAnim, float animationIntervar)
        {
            if (_hasAnimationEventScript) //优先使用武器脚本进行动画控制
                return _weaponAnimEScript.Play(onFinishAnim, animationIntervar);

            return null;
        }

        /// <summary>
        /// Passes the aim direction to every IAimable component on this object.
        /// </summary>
        public void Aim(Vector2 aimDir)
        {
            if (_rotationNotify.Length == 0)
                return;
            for (int i = 0; i < _rotationNotify.Length; i++)
            {
                _rotationNotify[i].OnAim(aimDir);
            }
        }
        
        /// <summary>
        /// Passes the new owner to every cached EquipComponent.
        /// </summary>
        public void Equip(Unit2 owner)
        {
            for (int i = 0; i < _weaponEquipComponents.Length; i++)
            {
                _weaponEquipComponents[i].Equip(owner);
            }
        }

        public void Unequip(Unit2 owner)
        {
            // Ends any running burst chain first, so its promise resolves before the unequip
            // listeners run.
            onInterruptChain?.Invoke();
            owner.GetSceneComponent<DeathComponent>().Died -= OnOwnerDie;
            for (int i = 0; i < _weaponUnequipComponents.Length; i++)
            {
                _weaponUnequipComponents[i].OnUnequip(owner);
            }
        }

        /// <summary>
        /// Forwards a newly found target to every ITargetListener component.
        /// </summary>
        public void FindTarget(Unit2 target)
        {
            if (_findTargetNotify.Length == 0)
                return;
            for (int i = 0; i < _findTargetNotify.Length; i++)
            {
                _findTargetNotify[i].OnFindTarget(target);
            }
        }

        /// <summary>
        /// Lost targets go to IAimProvider components, not to the ITargetListener set.
        /// </summary>
        public void LoseTarget(Unit2 target)
        {
            if (_loseTargetNotify.Length == 0)
                return;
            for (int i = 0; i < _loseTargetNotify.Length; i++)
            {
                _loseTargetNotify[i].OnLoseTarget(target);
            }
        }

        public void OnToggleFlip(string sortingLayer, bool isUp)
        {
            FlipToggled?.Invoke(sortingLayer, isUp);
        }

        public void OnToggleRotation(string sortingLayer, bool isUp)
        {
            RotationToggled?.Invoke(sortingLayer, isUp);
        }

        public void UpdateProperty(ItemProperty upgrade)
        {
        }

        //测试接口，用于将设定的攻击间隔输出在日志中
        [ContextMenu("Show Attack Interval")]
        void __ShowAttackInterval()
        {
            // Divides by attack speed, as IsCoolingDown does, so it logs the same cooldown length
            // that Attack stores.
            Debug.LogError("AttackInterval:" + (this.Data.AttackInterval / _heroLevelCmp.Value));
        }
    }
}
