/*
 * Runs an NPC that replaces a random ability on the hero's weapons, driven by the Pickable and
 * SkeletonAnimation found on this object. A pickup stores the unit in _trigger and requires an
 * ability on the equipped or backpack weapon, plus enough gold for a flat price. It then picks an
 * ability key that is on neither weapon and opens a cached RepleceAbilityUI window for it. Once
 * the window reports a replacement, _repleceResult stays true, and later pickups and approaches
 * give only short tips. Once _key is chosen, it is reused for every later opening.
 */
using KVLib;
using Rebellion.Item;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class SumRepleceAbilityCtrl2 : MonoBehaviour
    {
        /// <summary>
        /// Must sit on the same GameObject, because OnEnable dereferences it without a check.
        /// </summary>
        Pickable _interactiveObject;

        UnitController _trigger = null;
        /// <summary>
        /// Set when the window reports a replacement and never reset here; it switches pickups to
        /// looping tips and mutes the approach animation.
        /// </summary>
        bool _repleceResult = false;
        int _needGold = 0;
        
        RepleceAbilityUI _repleceAbilityUI = null;
        /// <summary>
        /// Ability key offered to the player. While it is empty, OnCreateWeaponResult draws one,
        /// and from then on the same key is offered on every reopening.
        /// </summary>
        string _key;
        SkeletonAnimation _anim;

        public event Action Finished;

        void Awake()
        {
            // Both components must exist at Awake, since OnEnable and OnPlayerEnter use them
            // without checks.
            _interactiveObject = GetComponent<Pickable>();
            _anim = GetComponentInChildren<SkeletonAnimation>();

            _repleceResult = false;
            _tipIdx = 0;
        }

        void OnEnable()
        {

            _interactiveObject.OutlineEvent += EnableOutLine;
            _interactiveObject.PickedUpEvent += OnPickUp;
            _interactiveObject.EnterRangeEvent += OnPlayerEnter;
        }

        /// <summary>
        /// Unhooks exactly the three handlers added in OnEnable, then forgets any pending unit.
        /// </summary>
        void OnDisable()
        {
            _interactiveObject.OutlineEvent -= EnableOutLine;
            _interactiveObject.PickedUpEvent -= OnPickUp;
            _interactiveObject.EnterRangeEvent -= OnPlayerEnter;

            if (_trigger != null)
            {
                _trigger = null;
            }
        }

        public void PopDialog(string tips, Vector2 pos)
        {
            global::Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null)
            .PopDialogAutoHide(tips, pos, 0.5f);
        }
        /// <summary>
        /// Raises Finished on every opening attempt, before the window is shown.
        /// </summary>
        void OnCreateWeaponResult()
        {
            if (Finished != null)
            {
                Finished();
            }

            if (string.IsNullOrEmpty(_key))
            {

                DropItem();
            }
            else
            {
                
                RepleceAbility(_key);
            }
        }

        /// <summary>
        /// Gathers every ability key on the equipped and backpack weapons into dict, skipping null
        /// entries, so drawn abilities can be tested against both weapons.
        /// </summary>
        void DropItem()
        {
            HeroWeaponCmp weaponCmp = _trigger.GetComponent<HeroWeaponCmp>();
            var arr = GameController.Instance.SumAbilityProArr;
            var tmpList = new List<float>();
            var tmpIdxList = new List<int>();

            Rebellion.Item.WeaponItem weapon = weaponCmp.GetWeapon(0);
            Rebellion.Item.WeaponItem backpackWeapon = weaponCmp.GetBackpackWeapon(0);

            KeyValue[] kvMeleeList = weapon != null ? weapon.RandomAbilityDatas : null;
            KeyValue[] kvDisList = backpackWeapon != null ? backpackWeapon.RandomAbilityDatas : null;

            var dict = new Dictionary<string, bool>();
            if(kvMeleeList != null)
            {
                foreach (var single in kvMeleeList)
                {
                    if (single != null)
                    {
                        dict[single.Key] = true;
                    }
                }
            }
            if (kvDisList != null)
            {
                foreach (var single in kvDisList)
                {
                    if (single != null)
                    {
                        dict[single.Key] = true;
                    }
                }
            }

            var replaceableAbe = global::Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(7);

            // Keeps the last drawn ability whose key is absent from dict; if draws 2 and 5
            // qualify, _key ends as draw 5. With no match, _key stays as it was, which can be
            // null.
            for (int i = 0; i < replaceableAbe.Count; i++)
            {
                var curAbe = replaceableAbe[i];
                if (!dict.ContainsKey(curAbe.Key))
                {
                    _key = curAbe.Key;
                }
            }
            RepleceAbility(_key);
        }

        /// <summary>
        /// Opens the ability window only when at least one weapon carries an ability; otherwise it
        /// shows a refusal tip.
        /// </summary>
        void RepleceAbility(string abilityName)
        {
            int unitCount;
            int traitKVIdx;
            GetRepleceAbilityData(out unitCount,
                out traitKVIdx);

            if (unitCount > 0)
            {
                // The window is created once and cached; its two events are hooked only at
                // creation, so reopening adds no duplicate handlers.
                if (!_repleceAbilityUI)
                {
                    var go = global::Singleton<WindowManager>.Instance.OpenWindow(WindowId.RepleceWeaponAbility, GameUI.Instance.transform,0.8f);
                    _repleceAbilityUI = go.GetComponent<RepleceAbilityUI>();

                    _repleceAbilityUI.AbilityReplaced += OnRepleceWeaponResult;
                    _repleceAbilityUI.WindowClosedEvent += OnRepleceAbilityResult;

                    // Places the window and its Mask at the sibling index of the ItemMessageUI2
                    // dialog.
                    var siblingIndex = global::Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).transform.GetSiblingIndex();
                    _repleceAbilityUI.transform.SetSiblingIndex(siblingIndex);

                    _repleceAbilityUI.Mask.transform.SetSiblingIndex(siblingIndex);
                }
                
                // Each opening resets dropOldAbility, loads the ability and the slot data, and
                // shows the price set earlier by CkeckWeaponCondition.
                _repleceAbilityUI.dropOldAbility = false;
                _repleceAbilityUI.PlaceAbility(abilityName);
                _repleceAbilityUI.SettingUIByWeaponAbility(unitCount, traitKVIdx);

                _repleceAbilityUI.Show(false);
                _repleceAbilityUI.UpdatePrice(_needGold);
            }
            else
            {
                PopDialog(LocalizationManager.Translate("cant_replece_ability_dialog"), transform.position + Vector3.up * 2);
            }
        }

        /// <summary>
        /// Deducts _needGold from the GoldCmp beside the trigger's HeroWeaponCmp; _trigger must
        /// still be set.
        /// </summary>
        void PayGold()
        {
            GoldCmp goldCmp = _trigger.GetComponent<HeroWeaponCmp>().GetComponent<GoldCmp>();
            goldCmp.ConsumeGold(_needGold);
        }

        /// <summary>
        /// unitCount counts the weapons holding at least one non-null ability, from 0 to 2.
        /// traitKVIdx is 0 when the equipped weapon has one, 1 when only the backpack weapon has
        /// one, and -1 when neither has one. Both weapons with abilities give 2 and 0, and only the
        /// backpack gives 1 and 1.
        /// </summary>
        void GetRepleceAbilityData(out int unitCount,
            out int traitKVIdx)
        {
            unitCount = 0;
            traitKVIdx = -1;

            HeroWeaponCmp weaponCmp = _trigger.GetComponent<HeroWeaponCmp>();

            Rebellion.Item.WeaponItem weapon = weaponCmp.GetWeapon(0);
            Rebellion.Item.WeaponItem backpackWeapon = weaponCmp.GetBackpackWeapon(0);

            KeyValue[] equipedList0 = weapon.RandomAbilityDatas;
            KeyValue[] equipedList1 = backpackWeapon?.RandomAbilityDatas;

            #region 计数槽0
            if (equipedList0 != null)
            {
                foreach (KeyValue curAb in equipedList0)
                {
                    if (curAb != null)
                    {
                        unitCount++;
                        traitKVIdx = 0;
                        break;
                    }
                }
            }

            #endregion

            #region 计数槽1

            if (equipedList1 != null)
            {
                foreach (KeyValue curAb in equipedList1)
                {
                    if (curAb != null)
                    {
                        unitCount++;
                        if (traitKVIdx != -1)
                        {
                            break;
                        }
                        traitKVIdx = 1;
                        return;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Marks the exchange as done, closes and drops the cached window, and forgets the unit.
        /// The double negation uses Unity's object truth test, so a destroyed window counts as
        /// absent.
        /// </summary>
        void OnRepleceWeaponResult(UnitController val)
        {
            _repleceResult = true;
            if (!!_repleceAbilityUI)
            {
                _repleceAbilityUI.CloseWindow();
                _repleceAbilityUI = null;
            }
            if (_trigger != null)
            {
                _trigger = null;
            }
        }

        /// <summary>
        /// Runs when the window closes; the confirmation appears only if a replacement was
        /// reported, so closing without one shows nothing.
        /// </summary>
        void OnRepleceAbilityResult(WindowId abilityData)
        {
            if (_repleceResult)
            {
                
                PopDialog(LocalizationManager.Translate("repleced_ability_dialog"), transform.position + Vector3.up * 2);

            }
        }

        /// <summary>
        /// Shows a fixed farewell bubble above the NPC, then deactivates it, which also runs
        /// OnDisable.
        /// </summary>
        public void Disappear()
        {
            PopDialog("再见", transform.position + Vector3.up * 2);
            gameObject.SetActive(false);
        }

        static string[] _loopTips = new[] { "..." };

        int _tipIdx = 0;

        /// <summary>
        /// 检测是否可以参加合成后，开启ui
        /// </summary>
        public void OnPickUp(UnitController cri)
        {
            // _trigger is stored first because CkeckWeaponCondition reads it. That check runs
            // before the _repleceResult test, so even after a replacement the looping tip still
            // needs an ability and enough gold.
            _trigger = cri;

            if (!CkeckWeaponCondition())
            {
                return;
            }

            if (_repleceResult)
            {
                // Incrementing and then taking the modulo keeps _tipIdx inside the array; with one
                // entry it goes 0, then 1, then back to 0, so the same tip repeats.
                PopDialog(_loopTips[_tipIdx++], transform.position + Vector3.up * 2);
                _tipIdx %= _loopTips.Length;
                return;

            }


            OnCreateWeaponResult();
        }

        /// <summary>
        /// Needs a non-null equipped weapon. It passes when either weapon has a non-null ability
        /// and the hero's gold is at least GetFlatPrice(1); each failure shows its own tip and
        /// clears _trigger. _needGold is set even when the gold test fails, and the failure tip is
        /// formatted with it.
        /// </summary>
        bool CkeckWeaponCondition()
        {
            HeroWeaponCmp weaponCmp = _trigger.GetComponent<HeroWeaponCmp>();
            Rebellion.Item.WeaponItem weapon = weaponCmp.GetWeapon(0);
            Rebellion.Item.WeaponItem backpackWeapon = weaponCmp.GetBackpackWeapon(0);

            KeyValue[] equipedList0 = weapon.RandomAbilityDatas;
            KeyValue[] equipedList1 = backpackWeapon == null?
                null:backpackWeapon.RandomAbilityDatas;
            bool con1 = false;

            if (equipedList0 != null)
            {
                foreach (KeyValue curAb in equipedList0)
                {
                    if (curAb != null)
                    {
                        con1 = true;
                        break;
                    }
                }
            }


            if (equipedList1 != null)
            {
                foreach (KeyValue curAb in equipedList1)
                {
                    if (curAb != null)
                    {
                        con1 = true;
                        break;
                    }
                }
            }

            if (!con1)
            {
                PopDialog(LocalizationManager.Translate("sum_replece_ab_noab"), transform.position + Vector3.up * 2);
                _trigger = null;
                return false;
            }

            GoldCmp goldCmp = weaponCmp.GetComponent<GoldCmp>();
            _needGold = ConfigManager.Instance.ItemPrices.GetFlatPrice(1);

            bool con2 = goldCmp.CurrentGold() >= _needGold;
            if (!con2)
            {
                string hintMsg = string.Format(LocalizationManager.Translate("change_gun_npc_slot_tip2"), _needGold);
                PopDialog(hintMsg, transform.position + Vector3.up * 2);
                _trigger = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// After a replacement, approaching does nothing. Otherwise it plays idle2 once on track 0,
        /// queues a looping idle after it, and shows a greeting tip.
        /// </summary>
        void OnPlayerEnter(UnitController controller)
        {
            if (_repleceResult)
            {
                return;
            }

            _anim.state.SetAnimation(0, "idle2", false);
            _anim.state.AddAnimation(0, "idle", true, 0f);
            PopDialog(LocalizationManager.Translate("sum_replece_ab_tip1"), transform.position + Vector3.up * 2);
        }

        /// <summary>
        ///  玩家接触到进行后屏蔽交互框
        /// </summary>
        void OnPlayerExit(UnitController controller)
        {
            // Closes the cached window if it still exists and clears the reference, so the next
            // opening creates a new window.
            if (!!_repleceAbilityUI)
            {
                _repleceAbilityUI.CloseWindow();
                _repleceAbilityUI = null;
            }
        }


        /// <summary>
        /// Subscribed to OutlineEvent while enabled; it ignores the value.
        /// </summary>
        public void EnableOutLine(bool enable)
        {

        }
    }
}
