/*
 * Manages the hero's weapons and ornaments. Slot 0 of the base component holds the active weapon,
 * and `backpackWeapons` holds the stowed ones, with the last entry always the next to come out.
 * Pickups, swaps, removals and the out-of-ammo fallback all release the outgoing weapon's
 * abilities and unequip slot 0 before the incoming weapon goes through `EquipCurrentWeapon` and
 * gets its abilities back. Ornaments are kept as stacks of same-Id items in a resizable
 * `ornamentSlots` array; each item's abilities are added when it is equipped and removed when it
 * leaves. `Update` drives the muzzle light, the stowed weapons' cooldowns and the attack
 * start/stop sounds.
 */
using System;
using System.Collections.Generic;
using KVLib;
using Rebellion.Item;
using Promises;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Rebellion.Abilities;

namespace Rebellion
{
    [RequireComponent(typeof(SwitchWeapon))]
    public sealed class HeroWeaponCmp : WeaponCmp
    {
        /// <summary>
        /// Counts the equipped weapon plus the stowed ones, so with 2 a pickup stows the current
        /// weapon only while the backpack is empty. It is public static and mutable, so a change
        /// affects every hero.
        /// </summary>
        public static int BACKPACK_CAPACITY = 2;

        /// <summary>
        /// Seconds the muzzle light stays on after each gun attack.
        /// </summary>
        const float GUN_FIRE_KEEP_TIME = 0.1f;

        public event Action<WeaponItem> OnWeaponChanged;
        public event Action<WeaponItem> OnWeaponRemoved;
        public event Action OnWeaponPickedUp;
        public event Action<Item.Item, int> OnOrnamentEquipped;
        public event Action<Item.Item, int> OnOrnamentUnequipped;

        /// <summary>
        /// Stowed weapons. The last index is the one `SwitchWeapon`, `NextWeapon`, `RemoveWeapon`
        /// and `RemoveTemporaryWeapon` take from.
        /// </summary>
        private List<WeaponItem> backpackWeapons = new List<WeaponItem>();

        /// <summary>
        /// Each non-null entry is a stack of items sharing one Id, which is stored in its `Slot`.
        /// The length starts at 1 and is then set by `ResetOrnamentCapacity`.
        /// </summary>
        private Inventory[] ornamentSlots = new Inventory[1];

        public List<WeaponItem> BackpackWeapons { get { return backpackWeapons; } }

        public GunItem DefaultGun { get { return defaultGun; } }

        public bool IsTemporaryWeapon { get { return isTemporaryWeapon; } }

        /// <summary>
        /// Fallback gun built from config in `Awake`. It goes into slot 0 as a temporary weapon
        /// when no usable weapon is left.
        /// </summary>
        GunItem defaultGun;
        GameObject gunFireLight;
        /// <summary>
        /// Remaining muzzle-light time, counted down in `Update`.
        /// </summary>
        float gunFireTimer;

        SwitchWeapon switchWeaponModel;

        /// <summary>
        /// True while slot 0 holds a fallback from `SetTemporaryWeapon`. A temporary weapon is
        /// never put back into the backpack by `SwitchWeapon`.
        /// </summary>
        bool isTemporaryWeapon;
        /// <summary>
        /// Id of the weapon used in the last `Attack`, so the start and stop sounds in `Update`
        /// match it.
        /// </summary>
        int attackWeaponId;
        /// <summary>
        /// True when the attack-start sound may play next, and false once it has played and only
        /// the stop sound is pending.
        /// </summary>
        bool fireSoundReady;

        /// <summary>
        /// Expects child objects named "Model" (carrying `SwitchWeapon`) and "GunFireLight". The
        /// default gun is built here at level 1, white quality, with its intrinsic abilities
        /// loaded.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            switchWeaponModel = transform.Find("Model").GetComponent<SwitchWeapon>();

            WeaponData weaponData = ConfigManager.Instance.DefaultWeapon;
            defaultGun = new GunItem(weaponData as GunData, 1, ItemQuality.white, 0);
            defaultGun.LoadIntrinsicAbilities();

            gunFireLight = transform.Find("GunFireLight").gameObject;
            gunFireLight.SetActive(false);
            fireSoundReady = true;
        }

        /// <summary>
        /// Nulling the events drops every subscriber reference when the component is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            OnWeaponChanged = null;
            OnWeaponRemoved = null;
            OnWeaponPickedUp = null;
            OnOrnamentEquipped = null;
            OnOrnamentUnequipped = null;
        }

        protected override void Update()
        {
            base.Update();
            // The light goes off on the first frame after the timer reaches zero. With 0.1 s at 60
            // fps, that is about seven frames.
            if (gunFireLight.activeSelf)
            {
                if (gunFireTimer <= 0)
                {
                    gunFireLight.SetActive(false);
                }
                else
                {
                    gunFireTimer -= Time.deltaTime;
                }
            }

            // A stowed weapon's CD counts down each frame and is clamped so it never goes
            // below zero.
            foreach (WeaponItem backpackWeapon in backpackWeapons)
            {
                if (backpackWeapon.CD > 0)
                {
                    backpackWeapon.CD -= Time.deltaTime;
                    if (backpackWeapon.CD <= 0)
                    {
                        backpackWeapon.CD = 0;
                    }
                }
            }

            // Edge detection on the global attacking flag. The begin sound plays once when
            // attacking starts, and the end sound plays once when it stops.
            if (fireSoundReady && GameController.inAttacking)
            {
                fireSoundReady = false;
                Singleton<SoundManager>.Instance.PlaySwitchBegin(attackWeaponId, transform.position);
            }
            else if (!fireSoundReady && !GameController.inAttacking)
            {
                fireSoundReady = true;
                Singleton<SoundManager>.Instance.PlaySwitchEnd(attackWeaponId, transform.position);
            }
        }

        /// <summary>
        /// Each stowed weapon's abilities are released before the backpack is emptied.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            for (int i = 0; i < backpackWeapons.Count; i++)
            {
                WeaponItem weapon = backpackWeapons[i];
                ReleaseWeaponAbility(weapon);
            }
            backpackWeapons.Clear();
        }

        /// <summary>
        /// Returns null for an index past the end. Negative indexes are not checked.
        /// </summary>
        public WeaponItem GetBackpackWeapon(int index)
        {
            if (index >= backpackWeapons.Count)
            {
                return null;
            }
            return backpackWeapons[index];
        }

        /// <summary>
        /// Lists the real weapons without the fallback. When slot 0 holds the default gun, the
        /// first two backpack entries are listed instead; otherwise slot 0 comes first, followed by
        /// the first backpack entry.
        /// </summary>
        public List<WeaponItem> GetWeapons()
        {
            List<WeaponItem> weapons = new List<WeaponItem>(2);

            if (defaultGun == GetWeapon(0))
            {
                weapons.Add(GetBackpackWeapon(0));
                WeaponItem weapon = GetBackpackWeapon(1);
                if (weapon != null)
                {
                    weapons.Add(weapon);
                }
            }
            else
            {
                weapons.Add(GetWeapon(0));
                WeaponItem weapon = GetBackpackWeapon(0);
                if (weapon != null)
                {
                    weapons.Add(weapon);
                }
            }
            return weapons;
        }

        /// <summary>
        /// Replaces the random ability at `abilitySlot` of a stowed weapon. The old one is removed,
        /// the config entry is loaded from "Item/rand_abilities" and stored on the weapon, and the
        /// new one is registered with `Abilities`.
        /// </summary>
        public Ability3 AddBackWeaponAbility(string abilityKey, int weaponIndex, int abilitySlot)
        {
            backpackWeapons[weaponIndex].RemoveRandomAbilityAt(abilitySlot);

            KeyValue abilityData = ConfigManager.Instance.GetAbility("Item/rand_abilities", abilityKey);

            backpackWeapons[weaponIndex].AddRandomAbilityData(abilityData, abilitySlot);

            Ability3 ability = Abilities.AddItemAbility(backpackWeapons[weaponIndex], abilityData, abilitySlot);
            // The event gets `Slots[weaponIndex]`, the equipped-slot entry at the same index, not
            // the backpack weapon.
            if (AddAbilityEvent != null)
            {
                AddAbilityEvent(Slots[weaponIndex]);
            }
            return ability;
        }

        /// <summary>
        /// Removes the stowed weapon's data first, raises the event, and only then unregisters the
        /// ability from `Abilities`.
        /// </summary>
        public void RemoveBackWeaponAbility(string abilityKey, int weaponIndex)
        {
            backpackWeapons[weaponIndex].RemoveRandomAbilityByKey(abilityKey);

            if (RemoveAbilityEvent != null)
            {
                RemoveAbilityEvent(Slots[weaponIndex]);
            }

            Abilities.RemoveItemAbility(backpackWeapons[weaponIndex], abilityKey);
        }

        /// <summary>
        /// The promise is rejected when the slot is empty, or when a gun is out of ammo and nothing
        /// usable is stowed. In that last case the default gun is equipped as a temporary weapon
        /// first.
        /// </summary>
        public override IPromise<bool> Attack(int slot, bool notify = true)
        {
            Promise2<bool> promise = new Promise2<bool>();

            if (Slots[slot] == null)
            {
                promise.Reject(new ApplicationException("No weapon!"));
                return promise;
            }

            if (Slots[slot].WeaponKind == WeaponKind.Gun)
            {
                GunItem gun = Slots[slot] as GunItem;
                // Owners with `NoCostAmmo` keep firing at zero ammo.
                if (gun.Ammo == 0 && !gun.Owner.HasStatus(UnitState2.NoCostAmmo) )
                {

                    Singleton<SoundManager>.Instance.PlaySound(9004, false);

                    // A stowed gun with ammo or any sword counts as usable. `SwitchWeapon` then
                    // brings in the last backpack entry, which is not necessarily the candidate
                    // that matched.
                    bool found = false;
                    foreach (WeaponItem candidate in backpackWeapons)
                    {
                        if (candidate.WeaponKind == WeaponKind.Gun && (candidate as GunItem).Ammo > 0
                            || candidate.WeaponKind == WeaponKind.Sword)
                        {
                            SwitchWeapon();
                            found = true;
                            Debug.Log("找到可用的武器");
                            break;
                        }
                    }
                    if (!found)
                    {
                        Debug.Log("没有可用武器");
                        SetTemporaryWeapon(defaultGun);
                        promise.Reject(new ApplicationException("Out Of Ammo!"));
                        return promise;
                    }
                }

                // Runs for every gun attack that reaches this point, including right after the
                // switch above.
                gunFireTimer = GUN_FIRE_KEEP_TIME;
                gunFireLight.SetActive(true);
            }

            // Read from the slot again, so after an automatic switch it is the new weapon's Id.
            attackWeaponId = Slots[slot].Id;
            return base.Attack(slot, notify);
        }

        /// <summary>
        /// Builds an ability array parallel to `AbilityIds`. Empty ids leave null holes, so
        /// positions are kept: for ["a", "", "b"], index 1 stays null and the weapon gets 3
        /// random-ability slots.
        /// </summary>
        public void PickupWeapon(TagRecord data) 
        {
            KeyValue[] magicAbilitys = null;
            if (data.AbilityIds != null)
            {
                magicAbilitys = new KeyValue[data.AbilityIds.Length];
                for (int i = 0; i < data.AbilityIds.Length; i++)
                {
                    string magicId = data.AbilityIds[i];
                    if (!string.IsNullOrEmpty(magicId))
                    {
                        KeyValue ability = ConfigManager.Instance.GetAbility("Item/rand_abilities", magicId);
                        magicAbilitys[i] = ability;
                    }
                }
            }

            PickupWeapon(data.WeaponId, data.WeaponLevel, (ItemQuality)data.WeaponQuality, magicAbilitys);
        }

        /// <summary>
        /// Same conversion as the `TagRecord` overload, reading from a saved hero record.
        /// </summary>
        public void PickupWeapon(HeroData3 data)
        {
            KeyValue[] magicAbilitys = null;
            if (data.Abilities != null)
            {
                magicAbilitys = new KeyValue[data.Abilities.Length];
                for (int i = 0; i < data.Abilities.Length; i++)
                {
                    string magicId = data.Abilities[i];
                    if (!string.IsNullOrEmpty(magicId))
                    {
                        KeyValue ability = ConfigManager.Instance.GetAbility("Item/rand_abilities", magicId);
                        magicAbilitys[i] = ability;
                    }
                }
            }

            PickupWeapon(data.Id, data.Level, (ItemQuality)data.Quality, magicAbilitys);
        }

        public void PickupWeapon(int weaponId, int level, ItemQuality quality, KeyValue[] abilities)
        {
            WeaponData weaponData = ConfigManager.Instance.GetWeaponData(weaponId);
            // The random-ability slot count is the array length including null entries, or 0 when
            // there is no array.
            WeaponItem weapon = CreateWeapon(weaponData, level, quality, abilities == null ? 0 : abilities.Length);

            if (abilities != null)
            {
                weapon.AddRandomAbilityDatas(abilities);
            }
            PickupWeapon(weapon, 0);
        }

        /// <summary>
        /// The `weaponIndex` argument is not read; the weapon always goes to slot 0. The pickup
        /// sound, collection entry and weapon stat are recorded on every call, including when
        /// `RemoveWeapon` brings back a stowed weapon.
        /// </summary>
        public void PickupWeapon(WeaponItem weapon, int weaponIndex)
        {
            Singleton<SoundManager>.Instance.PlayItemPickup(weapon, transform.position);
            ModuleLocator.Get<CollectionManager>().AddWeapon(weapon.Id);
            ModuleLocator.Get<GameStatistics>().IncrementWeaponStat(weapon.Id, 1);

            // A temporary fallback is removed first, which re-equips the last stowed weapon, so
            // that weapon is the one stowed or dropped below.
            if (isTemporaryWeapon)
            {
                RemoveTemporaryWeapon();
            }

            // Backpack full: with capacity 2 and one stowed weapon, the current weapon is dropped
            // on the floor and its random abilities are dropped as separate pickups. Example:
            // holding A, pick up B, so A is stowed; then pick up C, so B is dropped and the
            // backpack stays [A].
            if (backpackWeapons.Count >= (BACKPACK_CAPACITY-1))
            {
                ReleaseWeaponAbility(Slots[0]);
                DropWeaponAbilities(Slots[0]);
                DropWeapon(Slots[0]);
                UnEquipWeapon(0);
            }
            else
            {
                if (Slots[0] != null)
                {
                    ReleaseWeaponAbility(Slots[0]);
                    backpackWeapons.Add(Slots[0]);
                    // Weapons that don't follow aim get the spine reset to their initial angle
                    // before leaving the hand. For example, an `InitRotation` of 90 gives a
                    // direction of (0, 1).
                    if (!Slots[0].WeaponData.FollowRotation)
                    {
                        float angle = Slots[0].WeaponData.InitRotation;
                        angle *= Mathf.Deg2Rad;
                        Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                        Spine.Rotate(direction);
                        Spine.ToggleRotation(Slots[0].WeaponData.Name, true);
                    }
                    UnEquipWeapon(0);
                }
            }

            EquipCurrentWeapon(weapon);

            AddWeaponAbility(weapon);

            if (OnWeaponPickedUp != null)
            {
                OnWeaponPickedUp();
            }
        }

        // 直接和当前绑定的武器替换
        public void ExchangeCurrentWeapon(WeaponItem weapon)
        {
            // Unlike `PickupWeapon`, the outgoing weapon is neither stowed nor dropped here; after
            // its abilities are released and it is unequipped, this component keeps no reference
            // to it.
            Singleton<SoundManager>.Instance.PlayItemPickup(weapon, transform.position);
            ModuleLocator.Get<CollectionManager>().AddWeapon(weapon.Id);
            ModuleLocator.Get<GameStatistics>().IncrementWeaponStat(weapon.Id, 1);

            if (isTemporaryWeapon)
            {
                RemoveTemporaryWeapon();
            }

            if (Slots[0] != null)
            {
                ReleaseWeaponAbility(Slots[0]);
                if (!Slots[0].WeaponData.FollowRotation)
                {
                    float angle = Slots[0].WeaponData.InitRotation;
                    angle *= Mathf.Deg2Rad;
                    Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    Spine.Rotate(direction);
                    Spine.ToggleRotation(Slots[0].WeaponData.Name, true);
                }
                UnEquipWeapon(0);
            }

            EquipCurrentWeapon(weapon);
            AddWeaponAbility(weapon);
            if (OnWeaponPickedUp != null)
            {
                OnWeaponPickedUp();
            }
        }

        /// <summary>
        /// After removing the weapon in `slot`, the last stowed weapon is re-equipped through
        /// `PickupWeapon`. If nothing is stowed, the default gun becomes a temporary weapon.
        /// </summary>
        public void RemoveWeapon(int slot)
        {
            WeaponItem weapon = Slots[slot];
            ReleaseWeaponAbility(weapon);
            UnEquipWeapon(slot);
            NotifyWeaponRemoved(weapon);

            if (backpackWeapons.Count > 0)
            {
                int index = (backpackWeapons.Count - 1);
                WeaponItem backpackWeapon = backpackWeapons[index];
                backpackWeapons.RemoveAt(index);

                PickupWeapon(backpackWeapon, 0);
            }
            else
            {
                SetTemporaryWeapon(defaultGun);
            }
        }

        /// <summary>
        /// Removes a stowed weapon without dropping it. Its abilities are released and listeners
        /// are notified.
        /// </summary>
        public void RemoveBackpackWeapon(int slot)
        {
            WeaponItem weapon = backpackWeapons[slot];
            ReleaseWeaponAbility(weapon);
            backpackWeapons.RemoveAt(slot);

            NotifyWeaponRemoved(weapon);
        }

        // 和背包的武器互换
        public void SwitchWeapon()
        {
            // Swaps slot 0 with the last backpack entry. This does nothing under `NoSwitchWeapon`
            // or with an empty backpack.
            if (controller.HasState(UnitState2.NoSwitchWeapon))
            {
                return;
            }

            if (backpackWeapons.Count == 0)
            {
                return;
            }

            WeaponItem backpackWeapon = backpackWeapons[backpackWeapons.Count-1];
            if (backpackWeapon != null)
            {
                WeaponItem weapon = Slots[0];
                ReleaseWeaponAbility(weapon);
                UnEquipWeapon(0);
                backpackWeapons.Remove(backpackWeapon);

                // A temporary fallback is discarded instead of stowed, and the flag is cleared
                // because the incoming weapon is a real one.
                if (!isTemporaryWeapon)
                {
                    backpackWeapons.Add(weapon);

                }
                isTemporaryWeapon = false;

                EquipCurrentWeapon(backpackWeapon);
                AddWeaponAbility(backpackWeapon);
            }
        }

        /// <summary>
        /// Peeks at the weapon `SwitchWeapon` would bring in, without changing anything.
        /// </summary>
        public WeaponItem NextWeapon()
        {
            if (backpackWeapons.Count == 0)
            {
                return null;
            }

            return backpackWeapons[backpackWeapons.Count-1];
        }

        /// <summary>
        /// The `isTemporary` argument is not read. The model, slot 0 and spine are switched in that
        /// order, then the pickup sound plays and change listeners are notified.
        /// </summary>
        private void EquipCurrentWeapon(WeaponItem weapon, bool isTemporary = false)
        {
            switchWeaponModel.Switch(weapon, controller.Data);
            EquipWeapon(weapon, 0);
            Spine.SwitchWeapon(weapon);
            Singleton<SoundManager>.Instance.PlayItemPickup(weapon, transform.position);

            NotifyWeaponChanged(weapon);
        }

        /// <summary>
        /// Stows the current weapon, if there is one, and then equips `weapon` with the temporary
        /// flag set, so the next switch or pickup discards it.
        /// </summary>
        public void SetTemporaryWeapon(WeaponItem weapon)
        {
            if (Slots[0] != null)
            {
                ReleaseWeaponAbility(Slots[0]);
                backpackWeapons.Add(Slots[0]);
                UnEquipWeapon(0);
            }
            EquipCurrentWeapon(weapon, true);
            isTemporaryWeapon = true;
        }

        /// <summary>
        /// Restores the last stowed weapon and adds its abilities before equipping it. If the
        /// backpack is empty, slot 0 is just left unequipped. The `reequip` argument is not read.
        /// </summary>
        public void RemoveTemporaryWeapon(bool reequip = true)
        {
            UnEquipWeapon(0);
            isTemporaryWeapon = false;
            if (backpackWeapons.Count > 0)
            {
                WeaponItem lastWeapon = backpackWeapons[backpackWeapons.Count - 1];
                backpackWeapons.RemoveAt(backpackWeapons.Count - 1);
                AddWeaponAbility(lastWeapon);
                EquipCurrentWeapon(lastWeapon);
            }
        }

        private void NotifyWeaponChanged(WeaponItem weapon)
        {
            // The pooled args are returned right after modifiers handle them, so a modifier must
            // not keep a reference to them.
            ItemEventArgs args = ObjectPool<ItemEventArgs>.Rent().Initialize(weapon);

            Modifiers.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.TokenQuebec, args));
            ObjectPool<ItemEventArgs>.Return(args);

            if (OnWeaponChanged != null)
            {
                OnWeaponChanged(weapon);
            }
        }


        private void NotifyWeaponRemoved(WeaponItem weapon)
        {
            if (OnWeaponRemoved != null)
            {
                OnWeaponRemoved(weapon);
            }
        }

        /// <summary>
        /// Fires only the C# event, skipping the modifier notification that `NotifyWeaponChanged`
        /// sends.
        /// </summary>
        public void RaiseOnChangeWeaponEvent(WeaponItem weapon)
        {
            if (OnWeaponChanged != null)
            {
                OnWeaponChanged(weapon);
            }
        }

        #region 饰品

        /// <summary>
        /// Raises `OnOrnamentEquipped` for one item in a slot.
        /// </summary>
        private void ReActiveItem(Rebellion.Item.Item item, int slot = 0)
        {
            if (OnOrnamentEquipped != null)
            {
                OnOrnamentEquipped(item, slot);
            }
        }

        /// <summary>
        /// Raises `OnOrnamentUnequipped` once for each item in the inventory, in order, all with
        /// the same slot index.
        /// </summary>
        private void AddItem(Inventory item, int slot = 0)
        {
            for (int i = 0; i < item.Items.Count; i++)
            {
                AddItem(item.Items[i], slot);
            }
        }

        private void AddItem(Rebellion.Item.Item item, int slot = 0)
        {
            if (OnOrnamentUnequipped != null)
            {
                OnOrnamentUnequipped(item, slot);
            }
        }

        /// <summary>
        /// Each non-null random ability becomes a floor pickup at the hero's position with z = -1
        /// and is removed from the weapon at its own index, so the other indexes don't shift.
        /// </summary>
        public void DropWeaponAbilities(WeaponItem weapon)
        {
            KeyValue[] abilityDatas = weapon.RandomAbilityDatas;
            if (abilityDatas == null)
            {
                return;
            }

            for (int i = 0; i < abilityDatas.Length; i++)
            {
                KeyValue abilityData = abilityDatas[i];
                if (abilityData != null)
                {
                    int itemId = ConfigManager.Instance.GetRandomItemAbilityId(abilityData.Key);
                    Vector3 position = transform.position;
                    position.z = -1;
                    // This uses the integer overload of `Random.Range`, so each x and y force
                    // component is a whole number from -5 to 4.
                    Vector3 force = new Vector3(UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5), -10);
                    MapSystem.Instance2.DropItemManager.DropAbility(position, itemId, force);

                    weapon.RemoveRandomAbilityAt(i);
                }
            }
        }

        /// <summary>
        /// Drops 0.1 to 0.6 units below the hero. If that cell is not open space, the drop moves to
        /// the nearest open space within the current room's bounds; if none is found, the original
        /// point is kept.
        /// </summary>
        private void DropWeapon(WeaponItem weapon)
        {
            Vector2 position = (Vector2)transform.position + new Vector2(0, Random.Range(-0.6f, -0.1f));

            if (MapSystem.Instance2.Maps.Grid.GetState(position) != CellGrid.CellState.Space)
            {
                Vector2? nearest = MapSystem.Instance2.Maps.Grid.FindNearestSpaceFromWorld(
                    position, MapSystem.Instance2.Maps.CurrentRoom.WorldBounds);

                if (nearest != null)
                {
                    position = nearest.Value;
                }
            }

            Vector3 force = new Vector3(UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5), -10);
            MapSystem.Instance2.DropItemManager.DropManualItem(position, force, weapon);
        }

        /// <summary>
        /// Modifiers are told after each ornament ability change so they can re-evaluate.
        /// </summary>
        private void RemoveOrnamentAbility(Rebellion.Item.Item item)
        {
            Abilities.RemoveItemAbility(item, true);
            Modifiers.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerHotel, EventArgs.Empty));
        }

        /// <summary>
        /// Growing copies every slot into a larger array. Shrinking keeps the first `capacity`
        /// slots and, for each cut slot, removes its items' abilities and drops those items on the
        /// floor. Example: going from 3 slots to 1 handles slots 1 and 2. An unchanged capacity
        /// leaves the array as it is. Returns the resulting length.
        /// </summary>
        public int ResetOrnamentCapacity(int capacity)
        {
            Inventory[] resized = new Inventory[capacity];
            if (capacity > ornamentSlots.Length)
            {
                Array.Copy(ornamentSlots, resized, ornamentSlots.Length);
                ornamentSlots = resized;
            }
            else if (capacity < ornamentSlots.Length)
            {
                Array.Copy(ornamentSlots, resized, capacity);

                for (int i = capacity; i < ornamentSlots.Length; i++)
                {
                    if (ornamentSlots[i] != null)
                    {
                        RemoveOrnamentAbilities(ornamentSlots[i]);//删除技能

                        DropOrnamentAbilities(ornamentSlots[i]);
                    }
                }

                ornamentSlots = resized;
            }
            return ornamentSlots.Length;
        }

        /// <summary>
        /// Returns the first slot whose stack holds ornaments with Id `ornamentId`, or -1 if none
        /// does.
        /// </summary>
        public int FindOrnament(int ornamentId)
        {
            for (int i = 0; i < ornamentSlots.Length; i++)
            {
                if (ornamentSlots[i] != null && ornamentSlots[i].Slot == ornamentId)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the live array, so callers' changes affect the hero directly.
        /// </summary>
        public Inventory[] GetOrnaments()
        {
            return ornamentSlots;
        }

        /// <summary>
        /// Returns null for a slot past the end. Negative slots are not checked.
        /// </summary>
        public Inventory GetOrnament(int slot = 0)
        {
            if (slot >= ornamentSlots.Length)
            {
                return null;
            }
            return ornamentSlots[slot];
        }

        /// <summary>
        /// Unlike `GetEquipOrnamentsCount`, a slot only counts here if its stack has at least one
        /// item.
        /// </summary>
        public bool HasEquipOrnament()
        {
            for (int i = 0; i < ornamentSlots.Length; i++)
            {
                if (ornamentSlots[i] != null && ornamentSlots[i].Items.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same search as `FindOrnament`.
        /// </summary>
        public int OrnamentEquipSlot(int ornamentId)
        {
            for (int i = 0; i < ornamentSlots.Length; i++)
            {
                if (ornamentSlots[i] != null && ornamentSlots[i].Slot == ornamentId)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds `OrnamentCount` copies one by one, so same-Id copies stack in the same slot.
        /// </summary>
        public void PickUpOrnament(CounterRecord record, int slot = 0)
        {
            OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(record.OrnamentId);
            for (int i = 0; i < record.OrnamentCount; i++)
            {
                PickUpOrnament(ornamentData, record.OrnamentLevel, (ItemQuality)record.OrnamentQuality, slot);
            }
        }

        public void PickUpOrnament(OrnamentSaveData record, int slot = 0)
        {
            OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(record.Id);
            for (int i = 0; i < record.Count; i++)
            {
                PickUpOrnament(ornamentData, record.Level, (ItemQuality)record.Quality, slot);
            }
        }

        /// <summary>
        /// Builds a fresh item with its intrinsic abilities, equips it, and grants the stage reward
        /// for its Id.
        /// </summary>
        public void PickUpOrnament(OrnamentData ornamentData, int level, ItemQuality quality, int slot = 0)
        {
            Rebellion.Item.Item ornament = new Rebellion.Item.Item(ornamentData, level, quality);
            ornament.LoadIntrinsicAbilities();

            PickUpOrnament(ornament, slot);
            ModuleLocator.Get<CollectionManager>().GrantStageReward(ornamentData.Id);
        }

        /// <summary>
        /// Picking up a different Id than the slot holds removes the old stack's abilities, drops
        /// every item in it and empties it. A matching Id just adds to the stack.
        /// </summary>
        public void PickUpOrnament(Rebellion.Item.Item item, int slot = 0)
        {
            Singleton<SoundManager>.Instance.PlaySound(9009, false);

            if (ornamentSlots[slot] != null && ornamentSlots[slot].Slot != item.Id)
            {
                RemoveOrnamentAbilities(ornamentSlots[slot]);///删除技能

                DropOrnamentAbilities(ornamentSlots[slot]);

                ornamentSlots[slot].Items.Clear();
            }

            EquipOrnament(item, slot);

            // Assumes the item's data is an `OrnamentData`. The drop manager is then told this
            // ornament type and Id have been taken.
            OrnamentData data = item.ItemDataBase as OrnamentData;
            MapSystem.Instance2.DropItemManager.TryFillSlot(data.OrnamentType, data.Id);
        }

        /// <summary>
        /// Creates the slot's inventory on first use and records the item's Id as the stack's Id.
        /// The equipped event is raised before the abilities are added.
        /// </summary>
        private void EquipOrnament(Rebellion.Item.Item item, int slot = 0)
        {
            if (ornamentSlots[slot] == null)
            {
                ornamentSlots[slot] = new Inventory();
            }

            ornamentSlots[slot].Items.Add(item);
            ornamentSlots[slot].Slot = item.Id;

            ReActiveItem(item, slot);

            AddOrnamentAbility(item);
        }

        /// <summary>
        /// Removes the abilities of every item in the stack. The items stay in the inventory.
        /// </summary>
        private void RemoveOrnamentAbilities(Inventory slot)
        {
            for (int i = 0; i < slot.Items.Count; i++)
            {
                RemoveOrnamentAbilities(slot.Items[i]);
            }
        }

        private void RemoveOrnamentAbilities(Rebellion.Item.Item item)
        {
            RemoveOrnamentAbility(item);
        }

        private void DropOrnamentAbilities(Inventory slot)
        {
            for (int i = 0; i < slot.Items.Count; i++)
            {
                DropOrnamentAbilities(slot.Items[i]);
            }
        }

        /// <summary>
        /// Uses the same placement as `DropWeapon`: a point just below the hero, moved to the
        /// nearest open space if that point is blocked.
        /// </summary>
        private void DropOrnamentAbilities(Item.Item item)
        {
            Vector2 position = (Vector2)transform.position + new Vector2(0, Random.Range(-0.6f, -0.1f));

            if (MapSystem.Instance2.Maps.Grid.GetState(position) != CellGrid.CellState.Space)
            {
                Vector2? nearest = MapSystem.Instance2.Maps.Grid.FindNearestSpaceFromWorld(
                    position, MapSystem.Instance2.Maps.CurrentRoom.WorldBounds);

                if (nearest != null)
                {
                    position = nearest.Value;
                }
            }
            MapSystem.Instance2.DropItemManager.DropOrnament(position, item);
        }

        public void AddOrnamentAbility(Rebellion.Item.Item item)
        {
            Abilities.AddItemAbility(item, true);

            Modifiers.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerHotel, EventArgs.Empty));
        }

        /// <summary>
        /// Clears every ornament slot without dropping anything. A clone is taken before each slot
        /// is nulled, so the unequip events can still list every item with its slot index.
        /// </summary>
        public void DestoryOrnament()
        {
            if (ornamentSlots != null)
            {
                for (int i = 0; i < ornamentSlots.Length; i++)
                {
                    if (ornamentSlots[i] != null)
                    {
                        Inventory snapshot = ornamentSlots[i].Clone();

                        RemoveOrnamentAbilities(ornamentSlots[i]);
                        ornamentSlots[i] = null;

                        AddItem(snapshot, i);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the top item of `slot` `count` times, one item per call.
        /// </summary>
        public void DestoryOrnament(int slot, int count)
        {
            for (int i = 0; i < count; i++)
            {
                DestoryOrnament(slot);
            }
        }

        /// <summary>
        /// Removes the newest item of a stack. If it was the last one, the slot becomes null; an
        /// empty stack logs an error and returns.
        /// </summary>
        public void DestoryOrnament(int slot)
        {
            if (ornamentSlots != null)
            {
                int count = ornamentSlots[slot].Items.Count;
                Inventory snapshot = ornamentSlots[slot].Clone();

                if (count > 1)
                {
                    RemoveOrnamentAbilities(ornamentSlots[slot].Items[count - 1]);
                    ornamentSlots[slot].Items.RemoveAt(count - 1);
                }
                else if (count == 1)
                {
                    RemoveOrnamentAbilities(ornamentSlots[slot]);
                    ornamentSlots[slot] = null;
                }
                else
                {
                    Debug.LogError("error");
                    return;
                }

                // The snapshot was taken before the removal, so the unequip event fires for every
                // item the stack held. For a stack of 3, it fires 3 times, not once.
                AddItem(snapshot, slot);
            }
        }

        /// <summary>
        /// Returns the first non-null slot from the front, or from the back when `reverse` is set,
        /// or -1 when all slots are null.
        /// </summary>
        public int GetFirstNotEmptyOrnamentSlot(bool reverse = false)
        {
            if (reverse)
            {
                for (int i = ornamentSlots.Length-1; i > -1; i--)
                {
                    if (ornamentSlots[i] != null)
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < ornamentSlots.Length; i++)
                {
                    if (ornamentSlots[i] != null)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Mirror of the method above for null slots. Returns -1 when every slot is in use.
        /// </summary>
        public int GetFirstEmptyOrnamentSlot(bool reverse = false)
        {
            if (reverse)
            {
                for (int i = ornamentSlots.Length - 1; i > -1; i--)
                {
                    if (ornamentSlots[i] == null)
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < ornamentSlots.Length; i++)
                {
                    if (ornamentSlots[i] == null)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Counts non-null slots, not items, so a stack of 3 counts as 1.
        /// </summary>
        public int GetEquipOrnamentsCount()
        {
            int count = 0;
            for (int i = 0; i < ornamentSlots.Length; i++)
            {
                if (ornamentSlots[i] != null)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetSlotIndex(Inventory slot)
        {
            return Array.IndexOf(ornamentSlots, slot);
        }

        /// <summary>
        /// Matches both the ornament Id and the exact stack size. For example, with count 2 a slot
        /// holding 3 copies is skipped.
        /// </summary>
        public int GetSlotIndex(Rebellion.Item.Item item, int count)
        {
            for (int i = 0; i < ornamentSlots.Length; i++)
            {
                Inventory inventory = ornamentSlots[i];
                if (inventory != null && inventory.Slot == item.Id && inventory.Items.Count == count)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Ties the ornament slot count to the unit's `MultiplierStat`.
        /// </summary>
        public override void Init(Unit2 unit)
        {
            base.Init(unit);

            MultiplierStat capacityStat = unit.FindComponent<MultiplierStat>();
            // The stat value is cast to int, which truncates (2.7 gives 2 slots). The handler is
            // called once right away so the capacity matches before any change event arrives.
            Action<StatBase> onCapacityChanged = stat => ResetOrnamentCapacity((int)capacityStat.Value);
            onCapacityChanged(capacityStat);
            capacityStat.Changed += onCapacityChanged;
        }
    }
}
