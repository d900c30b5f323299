/*
 * Holds up to five weapon items for a unit and binds each one to a WeaponController, found by the
 * item's InstanceId in the InstanceIdRegistry, and to the Spine model's aim, flip and rotation.
 * CreateWeapon builds an item from data, then EquipWeapon puts it in a slot, hooks delegates and
 * refreshes the owner's stats; UnEquipWeapon unhooks the same delegates and refreshes stats again.
 * Attack returns a promise that settles after the optional attack animation and the controller's
 * attack. While an attack is pending, cantattack blocks CanAttack and the weapon's bone has flip
 * and rotation switched off. Init must run before any hero attack, because attackSpeedStat is only
 * set there and attack timing divides by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KVLib;
using Rebellion.Abilities;
using Promises;
using UnityEngine;
using Utils;

namespace Rebellion
{
    using Item;

    public class WeaponCmp : UnitComponent, IDestroyListener, IInitializable
    {
        /// <summary>
        /// Fixed capacity of Slots; OnDestroyed rebuilds the array at this size.
        /// </summary>
        public const int MAX_EQUIP_WEAPON_COUNT = 5;
        /// <summary>
        /// The slot index is the weapon's position and null means empty. No accessor checks the
        /// range, so an index outside 0..4 throws IndexOutOfRangeException.
        /// </summary>
        protected WeaponItem[] Slots = new WeaponItem[MAX_EQUIP_WEAPON_COUNT];

        #region Events

        /// <summary>
        /// Raised last in EquipWeapon, after the slot is filled and stats are refreshed.
        /// </summary>
        public Action<WeaponItem> EquipWeaponEvent;

        /// <summary>
        /// Raised last in UnEquipWeapon with the removed item, after its slot has been cleared.
        /// </summary>
        public Action<WeaponItem> UnEquipWeaponEvent;

        /// <summary>
        /// 装备随机词条
        /// </summary>
        public Action<WeaponItem> AddAbilityEvent;

        /// <summary>
        /// 卸载随机词条
        /// </summary>
        public Action<WeaponItem> RemoveAbilityEvent;

        #endregion

        protected ModelSpineCmp Spine;
        /// <summary>
        /// Cached so that Attack can skip animation handling when the unit has no ModelSpineCmp.
        /// Other methods call Spine directly.
        /// </summary>
        private bool hasSpine;
        protected AbilityCmp Abilities;
        protected UnitModifierCmp Modifiers;
        /// <summary>
        /// True while an attack promise is pending or after Lock(true). CanAttack returns false
        /// while it is set.
        /// </summary>
        private bool cantattack;
        protected AimTargetCmp AimTarget;
        /// <summary>
        /// Assigned in Init and used as the divisor in attack timing, so it is null until Init has
        /// run.
        /// </summary>
        private AttackSpeedStat attackSpeedStat;

        protected override void Awake()
        {
            base.Awake();
            this.Spine = GetComponent<ModelSpineCmp>();
            this.hasSpine = this.Spine != null;
            this.Abilities = GetComponent<AbilityCmp>();
            this.Modifiers = GetComponent<UnitModifierCmp>();
            this.AimTarget = GetComponent<AimTargetCmp>();
            // Unity's bool conversion makes a missing component false. Target found and target
            // lost events are forwarded to every slotted weapon's controller.
            if (AimTarget)
            {
                AimTarget.FindTargetEvent += FindTargetWeapon;
                AimTarget.LoseTargetEvent += LoseTargetWeapon;
            }
        }

        public virtual void Init(Unit2 owner)
        {
            // Whenever this stat changes, its new value is pushed into AimTarget as the search
            // radius.
            var searchStat = owner.GetOrAddComponent<NotifyingBoostStat>();
            searchStat.Changed += (stat) =>
            {
                if (AimTarget)
                    AimTarget.SetSearchRadius(searchStat.Value);
            };
            attackSpeedStat = owner.GetOrAddComponent<AttackSpeedStat>();
        }

        /// <summary>
        /// Drops subscribers to the equip and unequip events when the component is destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
            EquipWeaponEvent = null;
            UnEquipWeaponEvent = null;
        }

        /// <summary>
        /// Returns true if any slot is filled. Slots may be filled with gaps, so every index is
        /// checked.
        /// </summary>
        public bool HasWeapon()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i] != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Abilities are released while the weapon is still in its slot. UnEquipWeapon then unhooks
        /// it, and the slot is nulled either way.
        /// </summary>
        public virtual void Clear()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                var weapon = Slots[i];
                if (weapon != null)
                {
                    ReleaseWeaponAbility(weapon);
                    UnEquipWeapon(i);
                }

                Slots[i] = null;
            }
        }

        /// <summary>
        /// Returns null for an empty slot. An out-of-range index throws.
        /// </summary>
        public WeaponItem GetWeapon(int index) => Slots[index];

        /// <summary>
        /// 创建武器
        /// </summary>
        /// <param name="weaponData">武器数据</param>
        /// <param name="level">武器等级</param>
        /// <param name="quality">武器品质</param>
        /// <param name="star">武器星级</param>
        /// <returns>武器</returns>
        public WeaponItem CreateWeapon(WeaponData weaponData, int level, ItemQuality quality, int star)
        {
            // Logs and returns null, so callers must handle a null item.
            if (weaponData == null)
            {
                Debug.LogError("No weapon data ");
                return null;
            }

            WeaponItem weapon;
            // Only Gun builds a GunItem; every other kind builds a SwordItem. The as-casts give
            // null if the data's class does not match the kind.
            var weaponType = ((WeaponKind)weaponData.WeaponType);
            if (weaponType == WeaponKind.Gun)
            {
                var gunData = weaponData as GunData;
                weapon = new GunItem(gunData, level, quality, star);
            }
            else
            {
                var swordData = weaponData as SwordData;
                weapon = new SwordItem(swordData, level, quality, star);
            }

            // Owner is set before intrinsic abilities load. The item is not slotted here; that is
            // EquipWeapon's job.
            weapon.Owner = controller.Data;
            weapon.LoadIntrinsicAbilities();

            return weapon;
        }

        #region 装备武器和绑定
        /// <summary>
        /// 装备武器
        /// </summary>
        /// <param name="weapon">武器</param>
        /// <param name="slotIndex">插槽下标</param>
        public void EquipWeapon(WeaponItem weapon, int slotIndex)
        {
            // The most recently equipped weapon decides whether the whole unit counts as melee.
            controller.Data.IsMelee = weapon.WeaponKind == WeaponKind.Sword;
            //旋转跟随武器
            if (!weapon.WeaponData.FollowRotation)
            {
                // Degrees become a unit vector, so InitRotation 90 gives (0, 1). A fixed-angle
                // weapon turns the model to that angle once, then switches rotation off under the
                // weapon's name; UnEquipWeapon switches it back on.
                var rot = weapon.WeaponData.InitRotation;
                rot *= Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(rot), Mathf.Sin(rot));
                Spine.Rotate(dir);
                Spine.ToggleRotation(weapon.WeaponData.Name, false);
            }

            // The slot is assigned directly, so an item already there is replaced without the
            // UnEquipWeapon steps.
            Slots[slotIndex] = weapon;
            // The controller must already be registered, because the result is used without a null
            // check.
            var weaponController = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(weapon.InstanceId);
            weaponController.FlipToggled += SetFlip;
            weaponController.RotationToggled += SetRotation;
            //IItem 装备
            weaponController.Equip(controller.Data);
            // The Spine's aim requests now drive this weapon controller's Aim.
            Spine.RotateRequested += weaponController.Aim;
            //事件
            weapon.DamageChanged += ForceChangeDamge;
            weapon.SearchRadiusChanged += ForceChangeSearchRange;

            // Damage, search range and attack speed are always refreshed. Each further group is
            // refreshed only when the unit's data has the matching stats component.
            controller.UpdateProperty(StatType.Damage);
            controller.UpdateProperty(StatType.SearchRange);
            controller.UpdateProperty(StatType.AttackSpeed);
            if (controller.Data.FindComponent<CritStats>() != null)
            {
                controller.UpdateProperty(StatType.CritChance);
                controller.UpdateProperty(StatType.CritMultiplier);
            }
            if (controller.Data.FindComponent<PrimaryStats>() != null)
            {
                controller.UpdateProperty(StatType.FireChance);
            }
            if (controller.Data.FindComponent<SecondaryStats>() != null)
            {
                controller.UpdateProperty(StatType.PoisonChance);
                controller.UpdateProperty(StatType.PoisonMultiplier);
            }
            if (controller.Data.FindComponent<ExtendedStats>() != null)
            {
                controller.UpdateProperty(StatType.IceChance);
                controller.UpdateProperty(StatType.IceMultiplier);
                controller.UpdateProperty(StatType.IceDuration);
                controller.UpdateProperty(StatType.IceFirstFreeze);
                controller.UpdateProperty(StatType.IceOutFreezeBomb);
                controller.UpdateProperty(StatType.IceBombMultiplier);
                controller.UpdateProperty(StatType.IceBreakFreeze);
            }
            if (controller.Data.FindComponent<ReserveStats>() != null)
            {
                controller.UpdateProperty(StatType.SlowChance);
                controller.UpdateProperty(StatType.SlowMultiplier);
                controller.UpdateProperty(StatType.SlowDuration);
            }
            if (controller.Data.FindComponent<StunStats>() != null)
            {
                controller.UpdateProperty(StatType.StunChance);
                controller.UpdateProperty(StatType.StunDuration);
            }

            // Listeners run after all stat refreshes, so they see the new values.
            EquipWeaponEvent?.Invoke(weapon);
        }

        private void ForceChangeDamge(WeaponItem weapon)
        {
            controller.UpdateProperty(StatType.Damage);
        }

        private void ForceChangeSearchRange(WeaponItem weapon)
        {
            controller.UpdateProperty(StatType.SearchRange);
        }

        /// <summary>
        /// 卸下武器
        /// </summary>
        /// <param name="slotIndex">插槽下标</param>
        public void UnEquipWeapon(int slotIndex)
        {
            // Shake and recoil are stopped before the empty-slot check, so they stop even when
            // nothing is unequipped.
            Spine.StopShakeGun();
            Spine.StopRecoilGun();

            var weapon = Slots[slotIndex];
            if (weapon == null)
                return;
            //旋转跟随武器
            if (!weapon.WeaponData.FollowRotation)
            {
                // Same angle-to-vector step as EquipWeapon, but this time rotation under the
                // weapon's name is switched back on.
                var rot = weapon.WeaponData.InitRotation;
                rot *= Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(rot), Mathf.Sin(rot));
                Spine.Rotate(dir);
                Spine.ToggleRotation(weapon.WeaponData.Name, true);
            }
            // If an attack is pending, this lifts the lock and restores flip and rotation on that
            // weapon's bone now, instead of waiting for the attack promise to settle.
            if (cantattack)
            {
                cantattack = false;
                var boneName = weapon.InstanceId.ToString();
                SetFlipRotation(boneName, true);
            }
            // Handlers are detached in the same set that EquipWeapon attached them, so the
            // controller keeps no reference back to this component.
            var weaponController = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(weapon.InstanceId);
            //移除Weapon表现层
            weaponController.Unequip(controller.Data);
            weaponController.FlipToggled -= SetFlip;
            weaponController.RotationToggled -= SetRotation;

            Spine.RotateRequested -= weaponController.Aim;
            Slots[slotIndex] = null;

            //事件
            weapon.DamageChanged -= ForceChangeDamge;
            weapon.SearchRadiusChanged -= ForceChangeSearchRange;

            //刷新属性
            controller.UpdateProperty(StatType.Damage);
            // Only damage and attack speed are refreshed here; search range and the optional stat
            // groups that EquipWeapon refreshes are left as they are.
            controller.UpdateProperty(StatType.AttackSpeed);

            UnEquipWeaponEvent?.Invoke(weapon);
        }
        #endregion

        #region 武器词条
        /// <summary>
        /// Registers all of the item's abilities with AbilityCmp; ReleaseWeaponAbility undoes this
        /// with the same flag.
        /// </summary>
        public void AddWeaponAbility(WeaponItem weapon)
        {
            Abilities.AddItemAbility(weapon, true);
        }

        protected void ReleaseWeaponAbility(WeaponItem weapon)
        {
            Abilities.RemoveItemAbility(weapon, true);
        }

        /// <summary>
        /// 给武器添加固定词条
        /// </summary>
        /// <param name="key">词条的key名</param>
        /// <param name="weaponSlot">正在装备此武器的插槽</param>
        /// <param name="slot">需要配置的词条插槽 key=Key , RandSlot=词条数</param>
        public Ability3 AddWeaponAbility(string key, int weaponSlot, int slot)
        {
            // Any ability already in that ability slot is removed from the item first. The config
            // entry is then recorded on the item, and the live ability is created from it. The
            // returned object is that live ability.
            Slots[weaponSlot].RemoveRandomAbilityAt(slot);
            KeyValue ability = ConfigManager.Instance.GetAbility("Item/rand_abilities", key);
            Slots[weaponSlot].AddRandomAbilityData(ability, slot);

            var abi = Abilities.AddItemAbility(Slots[weaponSlot], ability, slot);

            //更新UI
            AddAbilityEvent?.Invoke(Slots[weaponSlot]);
            return abi;
        }

        /// <summary>
        /// 移除武器固定词条
        /// </summary>
        /// <param name="key">词条的key名</param>
        /// <param name="weaponSlot">正在装备此武器的插槽</param>
        public void RemoveWeaponAbility(string key, int weaponSlot)
        {
            // The UI event fires before the live ability is removed, so listeners see item data
            // without the entry while AbilityCmp still holds it.
            Slots[weaponSlot].RemoveRandomAbilityByKey(key);
            //更新UI
            RemoveAbilityEvent?.Invoke(Slots[weaponSlot]);
            Abilities.RemoveItemAbility(Slots[weaponSlot], key);
        }

        public void RemoveWeaponAbility(int weaponSlot, int slot)
        {
            //weaponSlot 正在装备此武器的插槽
            string b = Slots[weaponSlot].RandomAbilityDatas[slot].Key;
            // The key is read first because removal drops the entry, and the key is still needed
            // to remove the live ability.
            Slots[weaponSlot].RemoveRandomAbilityAt(slot);
            //更新UI
            RemoveAbilityEvent?.Invoke(Slots[weaponSlot]);
            Abilities.RemoveItemAbility(Slots[weaponSlot], b);
        }
        #endregion

        #region 攻击
        /// <summary>
        /// 单个武器攻击
        /// </summary>
        /// <param name="slotIndex">插槽下表</param>
        public virtual IPromise<bool> Attack(int slotIndex, bool isPlay = true)
        {
            // An empty slot yields a rejected promise rather than an exception.
            if (Slots[slotIndex] == null)
                return Promise2<bool>.Rejected(new ApplicationException("no weapon!" + slotIndex));

            var weapon = Slots[slotIndex];
            var weaponController = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(weapon.InstanceId);
            IPromise<bool> promise;
            // There are three paths. With an animation and a controller that has its own
            // animation, both run in parallel. With an animation but no controller animation, the
            // attack starts from the animation's event callback. In every other case the attack
            // starts directly.
            if (hasSpine)
            {
                var animName = weapon.WeaponData.AttackAnimation;
                if (isPlay && !string.IsNullOrEmpty(animName))
                {
                    if (weaponController.HasAnimation)
                    {
                        // Combines both results: it resolves false if either is false, true
                        // otherwise, and passes a rejection on.
                        var allPromise = new Promise2<bool>();
                        var speed = 1f;
                        if (controller.Data.Kind == UnitKind2.Hero)
                        {
                            // Only heroes scale the attack animation to the attack interval; other
                            // units play it at speed 1. The animation is fitted into 70% of the
                            // interval after attack speed. For example, AttackInterval 1.0 and attack
                            // speed 2 give an interval of 0.35, so a 0.7 s clip plays at speed 2.
                            var interval = weapon.AttackInterval / attackSpeedStat.Value * 0.7f;
                            speed = Spine.GetAnimationInfo(animName).duration / interval;
                        }
                        Promise2<bool>.All(new IPromise<bool>[] { Spine.PlayAnimationWithEvent(animName, null, true, speed, false),
                            StartAttack(weaponController) })
                            .Then((array) =>
                            {
                                // For results [true, false] the loop stops at the second entry and
                                // resolves false.
                                var ret = true;
                                foreach (var baseRet in array)
                                {
                                    if (!baseRet)
                                    {
                                        ret = baseRet;
                                        break;
                                    }
                                }

                                allPromise.Resolve(ret);
                            }, (exception) =>
                            {
                                allPromise.Reject(exception);
                            });
                        promise = allPromise;
                    }
                    else
                    {
                        // Same hero-only speed fit as the branch above.
                        var speed = 1f;
                        if (controller.Data.Kind == UnitKind2.Hero)
                        {
                            var interval = weapon.AttackInterval / attackSpeedStat.Value * 0.7f;
                            speed = Spine.GetAnimationInfo(animName).duration / interval;
                        }
                        // StartAttack runs as the animation's event callback, so the returned
                        // promise is the animation's.
                        promise = Spine.PlayAnimationWithEvent(animName, () => StartAttack(weaponController), true, speed, false);
                    }
                }
                else
                {
                    promise = StartAttack(weaponController);
                }
            }
            else
            {
                promise = StartAttack(weaponController);
            }


            // Set after the attack has started. Together with the bone toggles it holds until the
            // promise resolves or rejects.
            cantattack = true;

            //攻击冷却动作
            var boneName = weapon.InstanceId.ToString();
            SetFlipRotation(boneName, false);
            //效果
            promise = promise.Then((result) =>
            {
                cantattack = false;
                SetFlipRotation(boneName, true);
            }, (exception) =>
            {
                cantattack = false;
                SetFlipRotation(boneName, true);
            });
            return promise;
        }

        /// <summary>
        ///  设置攻击状态
        /// </summary>
        public void Lock(bool _canattack)
        {
            // True blocks CanAttack and false lifts the block. Cooldowns are not touched.
            cantattack = _canattack;
        }

        private IPromise<bool> StartAttack(WeaponController weaponCtrl)
        {
            // Ability and modifier handlers are notified before the controller attack starts.
            // BeforeDefend runs once Attack has returned, not when it completes.
            AddCD();
            var weapon = weaponCtrl.Data;
            Spine.StopShakeGun();
            // The first callback stops gun shake from the second shot on (atkCount > 0). The
            // second callback starts shake and recoil for guns.
            var promise = weaponCtrl.Attack((atkCount) =>
            {
                if (weapon.WeaponKind == WeaponKind.Gun && atkCount > 0)
                {
                    this.Spine.StopShakeGun();
                }
            }, (atkCount) =>
            {
                var scale = 1f;
                // A critical roll doubles shake angle and recoil. Their duration uses the same 70
                // percent of the attack-speed-adjusted interval as the animation.
                var cmpCritCmp = GetComponent<CritCmp>();
                if (cmpCritCmp && cmpCritCmp.IsCritical(false))
                {
                    scale = 2;
                }

                //激活枪射击
                if (weapon.WeaponKind == WeaponKind.Gun)
                {
                    var gunData = weapon.WeaponData as GunData;
                    this.Spine.ShakeGun(gunData.ShakeAngle * scale, weapon.AttackInterval / this.attackSpeedStat.Value * 0.7f);
                    this.Spine.RecoilGun(gunData.RecoilGun * scale, weapon.AttackInterval / this.attackSpeedStat.Value * 0.7f);
                }
            });
            BeforeDefend();
            return promise;
        }

        /// <summary>
        /// Switches flip and rotation together for one bone.
        /// </summary>
        private void SetFlipRotation(string bondName, bool isVisble)
        {
            Spine.ToggleFlip(bondName, isVisble);
            Spine.ToggleRotation(bondName, isVisble);
        }

        /// <summary>
        /// 动态判定的，有可能多个ABC或者多个AA攻击
        /// </summary>
        public IPromise<bool> Attack()
        {
            // Resolves false when slot 0 is empty, even if later slots hold weapons.
            if (Slots[0] == null)
            {
                return Promise2<bool>.Resolved(false);
            }

            // With slot 1 empty, only slot 0 attacks, even if slots 2 to 4 hold weapons.
            if (Slots[1] == null)
            {
                return Attack(0, true);
            }

            // Every filled slot attacks at once. The combined promise resolves true whatever each
            // weapon returned.
            var promiseUnits = new List<IPromise<bool>>();
            for (var i = 0; i < Slots.Length; i++)
            {
                var weapon = Slots[i];
                if (weapon != null)
                {
                    var promise = Attack(i, true);
                    promiseUnits.Add(promise);
                }

            }

            return Promise2<bool>.All(promiseUnits.ToArray()).Then(r => Promise2<bool>.Resolved(true));
        }

        private void AddCD()
        {
            // Args come from a pool and are freed after both loops, so handlers must not keep
            // them.
            var args = ObjectPool<UnitEventArgs>.Get().Initialize(controller.Data);
            //多词条
            Abilities.ForEach(abi => { abi.RaiseEvent(Abilities2.Ability06, args); });
            //单词条
            Modifiers.ForEach(abi => { abi.RaiseEvent(ModifierTokens.TokenAlpha, args); });
            ObjectPool<UnitEventArgs>.Free(args);
        }

        private void BeforeDefend()
        {
            // Same pattern as AddCD, with the events raised after the controller attack has been
            // started.
            var args = ObjectPool<UnitEventArgs>.Get().Initialize(controller.Data);
            //多词条
            Abilities.ForEach(abi => { abi.RaiseEvent(Abilities2.Ability07, args); });
            //单词条
            Modifiers.ForEach(abi => { abi.RaiseEvent(ModifierTokens.TokenBravo, args); });
            ObjectPool<UnitEventArgs>.Free(args);
        }
        #endregion

        /// <summary>
        /// False while locked or while any equipped weapon's controller is cooling down.
        /// </summary>
        public bool CanAttack()
        {
            if (cantattack)
                return false;
            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i] != null &&
                    Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(Slots[i].InstanceId).IsCoolingDown)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the controller cooldown flag for each equipped weapon; the item's CD countdown is
        /// separate and is not changed.
        /// </summary>
        public void UnlockWeapons()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i] != null)
                {
                    Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(Slots[i].InstanceId).IsCoolingDown = false;
                }
            }
        }

        /// <summary>
        /// Returns 0 for an empty slot.
        /// </summary>
        public float GetWeaponDamage(int slotIndex)
        {
            if (Slots[slotIndex] == null)
                return 0;
            return Slots[slotIndex].Damage;
        }

        /// <summary>
        /// Handlers for the controller's FlipToggled and RotationToggled events, hooked in
        /// EquipWeapon.
        /// </summary>
        private void SetFlip(string bondName, bool isVisble)
        {
            Spine.ToggleFlip(bondName, isVisble);
        }

        private void SetRotation(string bondName, bool isVisble)
        {
            Spine.ToggleRotation(bondName, isVisble);
        }

        /// <summary>
        /// Passes the new target to every slotted weapon's controller.
        /// </summary>
        private void FindTargetWeapon(Unit2 target)
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i] != null)
                {
                    Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(Slots[i].InstanceId).FindTarget(target);
                }
            }
        }

        /// <summary>
        /// Skips slots whose controller the registry no longer returns.
        /// </summary>
        private void LoseTargetWeapon(Unit2 target)
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i] != null)
                {
                    var weaponController = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(Slots[i].InstanceId);
                    if (weaponController != null)
                    {
                        weaponController.LoseTarget(target);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first destroy notification counts. It empties the slots by replacing the array,
        /// without the UnEquipWeapon steps, and clears the lock.
        /// </summary>
        public void OnDestroyed(Unit2 owner, bool isFirst)
        {
            if (!isFirst) return;
            Slots = new WeaponItem[MAX_EQUIP_WEAPON_COUNT];
            cantattack = false;
        }

        protected virtual void Update()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                if (Slots[i] != null)
                {
                    var w = Slots[i];
                    // Counts down once per frame and clamps at zero. CD 0.01 with deltaTime 0.016
                    // gives -0.006, which is set to 0.
                    if (w.CD > 0)
                    {
                        w.CD -= Time.deltaTime;
                        if (w.CD <= 0)
                        {
                            w.CD = 0;
                        }
                    }
                }
            }
        }
    }
}
