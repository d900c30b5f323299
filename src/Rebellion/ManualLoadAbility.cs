/*
 * A window that equips the hero's first weapon with chosen random abilities and an ornament. Start
 * fills three ability dropdowns with the translated keys from "Item/rand_abilities", and fills an
 * ornament dropdown with ornament names. It keeps the parallel lists _abilities and _ornaments so
 * that a dropdown's selected index maps back to a key or an id. LoadAbility looks up the three
 * chosen abilities and removes the weapon's current random abilities. It then adds the new
 * abilities slot by slot, up to SlotCount, gives the chosen ornament at white quality into
 * GameUI's selected ornament slot, and closes the window.
 */
using System;
using System.Collections.Generic;
using Rebellion.Item;
using UnityEngine;
using UnityEngine.UI;
using KVLib;
using Rebellion.Abilities;

namespace Rebellion
{

    /// <summary>
    /// 加载装备技能窗口
    /// </summary>
    public class ManualLoadAbility : WindowBase
    {

        private const string ItemAbilityPath = "Item/rand_abilities";
        private const string TarotAbilityPath = "Tarot/tarot_abilities";
        
        /// <summary>
        /// Entry i matches option i of every ability dropdown, because both were filled in the same
        /// loop order.
        /// </summary>
        private List<string> _abilities;
        [SerializeField]
        private DropdownG _ability1;
        [SerializeField]
        private DropdownG _ability2;
        [SerializeField]
        private DropdownG _ability3;
        
        private List<int> _ornaments;
        [SerializeField]
        private DropdownG _ornament;

        // Start is called before the first frame update
        void Start()
        {
            var it = ConfigManager.Instance.GetAbilities(ItemAbilityPath);
            // If the config returns nothing, _abilities stays null and the dropdowns keep the
            // options they already had.
            if (it != null && it.Count > 0)
            {
                _abilities = new List<string>();
                List<Dropdown.OptionData> ops = new List<Dropdown.OptionData>();
                foreach (var kv in it)
                {
                    _abilities.Add(kv.Key);
                    ops.Add(new Dropdown.OptionData(LocalizationManager.Translate(kv.Key)));
                }
                // All three dropdowns share the same options list, so the same index means the
                // same ability in each.
                _ability1.ClearOptions();
                _ability1.AddOptions(ops);
                _ability2.ClearOptions();
                _ability2.AddOptions(ops);
                _ability3.ClearOptions();
                _ability3.AddOptions(ops);
            }

            var ornaments = ConfigManager.Instance.GetAllOrnamentData();
            if (ornaments != null && ornaments.Count > 0)
            {
                _ornaments = new List<int>();
                var ops = new List<Dropdown.OptionData>();
                foreach (OrnamentData data in ornaments)
                {
                    _ornaments.Add(data.Id);
                    ops.Add(new Dropdown.OptionData(data.Name));
                }
                _ornament.ClearOptions();
                _ornament.AddOptions(ops);
            }
        }

        public void LoadAbility()
        {
            var hero = GameController.Instance.HeroEntity;
            if (hero == null)
            {
                return ;
            }

            List<KeyValue> removeAbilities = new List<KeyValue>(3);
            List<KeyValue> newAbilities = new List<KeyValue>(3);
            // The dropdown's value is used directly as the index into _abilities.
            string abilityName = _abilities[_ability1.value];
            KeyValue ability = ConfigManager.Instance.GetAbility(ItemAbilityPath, abilityName);
            // An ability that can't be found is logged and skipped. newAbilities can then hold
            // fewer than three entries, and later choices move into earlier slots.
            if (ability != null)
            {
                newAbilities.Add(ability);
            }
            else
            {
                Debug.LogError("not find:" + abilityName);
            }

            abilityName = _abilities[_ability2.value];
            ability = ConfigManager.Instance.GetAbility(ItemAbilityPath, abilityName);
            if (ability != null)
            {
                newAbilities.Add(ability);
            }
            else
            {
                Debug.LogError("not find:" + abilityName);
            }
            abilityName = _abilities[_ability3.value];
            ability = ConfigManager.Instance.GetAbility(ItemAbilityPath, abilityName);
            if (ability != null)
            {
                newAbilities.Add(ability);
            }
            else
            {
                Debug.LogError("not find:" + abilityName);
            }

            var weapon = hero.GetSceneComponent<HeroWeaponCmp>();
            if (newAbilities.Count > 0)
            {
                var rwe = weapon.GetWeapon(0);
                if (rwe != null)
                {
                    if (rwe.RandomAbilityDatas != null && rwe.RandomAbilityDatas.Length>0)
                    {
                        for (int i = 0; i < rwe.RandomAbilityDatas.Length; i++)
                        {
                            if (rwe.RandomAbilityDatas[i] != null)
                            {
                                // Null entries are skipped. Removal then goes by key on weapon
                                // index 0, after the whole list has been collected.
                                removeAbilities.Add(rwe.RandomAbilityDatas[i]);
                            }
                        }

                        foreach (var a in removeAbilities)
                        {
                            weapon.RemoveWeaponAbility(a.Key, 0);
                        }
                    }
                    
                    // Extra abilities beyond the weapon's slots are dropped. For example, three
                    // chosen abilities with SlotCount = 2 fill slots 0 and 1, and the third is not
                    // added.
                    int max = Mathf.Min(newAbilities.Count, rwe.SlotCount);
                    for (int i = 0; i < max; i++)
                    {
                        KeyValue a = newAbilities[i];
                        weapon.AddWeaponAbility(a.Key, 0, i);
                    }
                }
            }
            
            //饰品
            int ornamentID = _ornaments[_ornament.value];
            // The ornament step runs even when no new ability was added.
            OrnamentData od = ConfigManager.Instance.GetOrnamentData(ornamentID);
            if (od != null)
            {
                weapon.PickUpOrnament(od, 1, ItemQuality.white, GameUI.Instance.Ornaments.SelectedIndex);
            }
            
            // The window closes only on this path; when there is no hero, the method returns
            // earlier and the window stays open.
            CloseWindow();
        }
    }
}
