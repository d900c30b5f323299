/*
 * Static handlers for the gunman hero's abilities. MainAbilityStart sets a class-wide flag, stores
 * the ShowTime value and applies the attack-interval ability and enlarged fire scale to the weapon
 * in slot 0 before notifying the caster's modifiers. MainAbilityAfter clears the flag, resets that
 * weapon's scale to 1 and sends the closing modifier event. Other handlers add a second interval
 * ability, copy showTime into the ability config, cut a cooldown after heavy hits, and adjust a
 * newly equipped pistol or sword.
 */
using System.Collections.Generic;
using DG.Tweening;
using KVLib;
using UnityEngine;
using UnityEngine.UI;
using Rebellion.Util;
using Rebellion.Item;
using Rebellion.UI.Processor;
using Rebellion.TD;

namespace Rebellion.Abilities
{
    public class GunmanAbility
    {
        /// <summary>
        /// Class-wide and separate from the berserker's flag; it gates WeaponChangeAttackInterval
        /// and OnWeaponChange.
        /// </summary>
        static bool isMainAbilityActive = false;
        /// <summary>
        /// Starts at 3 and is overwritten whenever MainAbilityStart reads a ShowTime. The value
        /// persists after the ability ends and is what InspireTimeAdd writes into the config.
        /// </summary>
        static float showTime = 3;
        public static void MainAbilityStart(KeyValue data, AbilityBase e, Unit2 t)
        {
            // Must be set before the call below, because WeaponChangeAttackInterval returns early
            // while the flag is false.
            isMainAbilityActive = true;
            // showTime is passed by ref, so its current value acts as the default.
            e.GetParamReader().TryGetFloat(data["ShowTime"], ref showTime);
            WeaponChangeAttackInterval(data, e, t);

            UnitController order = e.GetCasterUnit().GetController();
            UnitEventArgs unitArgs = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(order.Data);
            order.Modifier.ForEach((Ability2 mod) =>
            {
                mod.RaiseEvent(ModifierTokens.MarkerGolf, unitArgs);
            });
            Utils.ObjectPool<UnitEventArgs>.Release(unitArgs);
        }
        public static void MainAbilityAfter(KeyValue data, AbilityBase e, Unit2 t)
        {
            isMainAbilityActive = false;
            // Resets the slot-0 weapon's fire scale before the closing event is sent to the
            // modifiers.
            ReChangeWeapon(e);
            UnitController order = e.GetCasterUnit().GetController();
            UnitEventArgs unitArgs = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(order.Data);
            order.Modifier.ForEach((Ability2 mod) =>
            {
                mod.RaiseEvent(ModifierTokens.MarkerFoxtrot, unitArgs);
            });
            Utils.ObjectPool<UnitEventArgs>.Release(unitArgs);
        }

        /// <summary>
        /// Builds an AbilityDefinition from the "gunman_change_attack_interval" config entry and
        /// attaches its passives to the slot-0 weapon. It then enlarges the fire point. An
        /// exception anywhere in the block, such as the dictionary throwing on a missing key, is
        /// caught and logged instead of propagating.
        /// </summary>
        public static void WeaponChangeAttackInterval(KeyValue data, AbilityBase e, Unit2 t){
            if(!isMainAbilityActive){
                return;
            }
            HeroWeaponCmp weaponCmp = e.GetCasterUnit().GetController().GetComponent<HeroWeaponCmp>();
            if(weaponCmp != null){
                WeaponItem wp = weaponCmp.GetWeapon(0);
                try{
                    Dictionary<string, KeyValue> abs = ConfigManager.Instance.GetAbilities("Hero/gunman_abilities");
                    string abName = "gunman_change_attack_interval";
                    KeyValue item = abs[abName];
                    AbilityDefinition ab = new AbilityDefinition(item.Key, item, wp);
                    ab.AttachPassives(wp);

                    float scale = 1f;
                    // A pistol gets a scale of 2; every other weapon kind gets 1.3.
                    if(wp.WeaponKind == Rebellion.Item.WeaponKind.Pistol){
                        scale = 2;
                    }else{
                        scale = 1.3f;
                    }

                    
                    //发射点放大
                    MonoBehaviour itemName = Singleton<InstanceIdRegistry>.Instance.GetItem(wp.InstanceId);
                    if(itemName != null){
                        
                        FireCmp fireCmp = itemName.GetComponent<FireCmp>();
                        if(fireCmp != null){
                            fireCmp.FireScale = scale;
                        }
                        //剑锋跟随放大
                        if(wp.WeaponKind == Rebellion.Item.WeaponKind.Sword){
                            // For swords, the fire point's parent is scaled uniformly so the blade
                            // grows with the fire scale.
                            fireCmp.Firepoint.parent.transform.localScale = new Vector3(scale, scale, scale);
                        }
                    }

                }catch(System.Exception ee){
                    Debug.LogError(e.ToString() + "," + ee.StackTrace);
                    
                }
            }
        }
        /// <summary>
        /// Attaches the "gunman_change_attack_interval2" entry in the same way, but without the
        /// active-flag check and without any rescaling.
        /// </summary>
        public static void WeaponChangeAttackInterval2(KeyValue data, AbilityBase e, Unit2 t){
           
            HeroWeaponCmp weaponCmp = e.GetCasterUnit().GetController().GetComponent<HeroWeaponCmp>();
            if(weaponCmp != null){
                WeaponItem wp = weaponCmp.GetWeapon(0);
                try{
                    Dictionary<string, KeyValue> abs = ConfigManager.Instance.GetAbilities("Hero/gunman_abilities");
                    string abName = "gunman_change_attack_interval2";
                    KeyValue item = abs[abName];
                    AbilityDefinition ab = new AbilityDefinition(item.Key, item, wp);
                    ab.AttachPassives(wp);
                }catch(System.Exception ee){
                    Debug.LogError(e.ToString() + "," + ee.StackTrace);
                    
                }
            }
        }
        /// <summary>
        /// Returns the slot-0 weapon to scale 1 through ToChangeBackSize.
        /// </summary>
        public static void ReChangeWeapon(AbilityBase e){
            HeroWeaponCmp weaponCmp = e.GetCasterUnit().GetController().GetComponent<HeroWeaponCmp>();
            if(weaponCmp != null){
                ToChangeBackSize(weaponCmp.GetWeapon(0));
            }
        }
        /// <summary>
        /// While the main ability is active, resets the weapon in backpack slot 0 to scale 1.
        /// </summary>
        public static void OnWeaponChange(KeyValue data, AbilityBase e, Unit2 t){
            if(!isMainAbilityActive){
                return;
            }
            HeroWeaponCmp weaponCmp = e.GetCasterUnit().GetController().GetComponent<HeroWeaponCmp>();
            if(weaponCmp != null){
                ToChangeBackSize(weaponCmp.GetBackpackWeapon(0));
            }
        }
        /// <summary>
        /// A null weapon is ignored. Otherwise FireScale is set back to 1 and, for swords, the fire
        /// point's parent is scaled back to (1, 1, 1), reversing WeaponChangeAttackInterval.
        /// </summary>
        public static void ToChangeBackSize(WeaponItem w){
            if(w == null){
                return;
            }
            string abName = "gunman_change_attack_interval";
            w.HasIntrinsicAbility(abName);

            float scale = 1f;
            MonoBehaviour itemName = Singleton<InstanceIdRegistry>.Instance.GetItem(w.InstanceId);
            if(itemName != null){ 
                FireCmp fireCmp = itemName.GetComponent<FireCmp>();
                if(fireCmp != null){
                    fireCmp.FireScale = scale;
                }
                if(w.WeaponKind == Rebellion.Item.WeaponKind.Sword){
                    fireCmp.Firepoint.parent.transform.localScale = new Vector3(scale, scale, scale);
                }
            }
        }
        /// <summary>
        /// Writes the stored showTime into the "showTime" child of every AbilitySpecial block in
        /// both interval entries of the dictionary returned by GetAbilities. Blocks without that
        /// child are skipped.
        /// </summary>
        public static void InspireTimeAdd(KeyValue data, AbilityBase e, Unit2 t){
            HeroWeaponCmp weaponCmp = e.GetCasterUnit().GetController().GetComponent<HeroWeaponCmp>();
            if(weaponCmp != null){
                WeaponItem wp = weaponCmp.GetWeapon(0);
                try{
                    Dictionary<string, KeyValue> abs = ConfigManager.Instance.GetAbilities("Hero/gunman_abilities");
                    string abName = "gunman_change_attack_interval";
                    foreach(KeyValue item in abs[abName].Children){
                        string key = item.Key;
                        if(key == "AbilitySpecial"){
                            KeyValue extralItem = item["showTime"];
                            if(extralItem != null){
                                extralItem.Set(showTime);
                            }

                        }
                    }
                    abName = "gunman_change_attack_interval2";
                    foreach(KeyValue item in abs[abName].Children){
                        string key = item.Key;
                        if(key == "AbilitySpecial"){
                            KeyValue extralItem = item["showTime"];
                            if(extralItem != null){
                                extralItem.Set(showTime);
                            }

                        }
                    }

                }catch(System.Exception ee){
                    Debug.LogError(e.ToString() + "," + ee.StackTrace);
                    
                }
            }
        }
        
        /// <summary>
        /// damageCount and reduce both default to 1. When the total of the "Damage" info reaches
        /// damageCount, the named ability's cooldown advances by reduce: with damageCount 3, a hit
        /// totalling 5 qualifies and a hit totalling 2 does not.
        /// </summary>
        public static void OnHurt(KeyValue data, AbilityBase e, Unit2 t)
        {

            int damageCount = 1;
            e.GetParamReader().TryGetSpecialInt("damageCount", ref damageCount);
            int reduce = 1;
            e.GetParamReader().TryGetSpecialInt("reduce", ref reduce);
            if ((((e.Modifiers.Get("Damage")) as DamageInfo).Total >= damageCount))
            {
                UnitController ut = e.GetCasterUnit().GetController();
                Ability3 ab = e.GetParamReader();
                string ability_name = "";
                ab.TryGetSpecialString("ability_name", ref ability_name);
                (ut.GetComponent<AbilityCmp>().GetAbilityByName(ability_name)).AdvanceCooldown(reduce);
            }
        }

        /// <summary>
        /// The weapon in slot 0 decides the change: a pistol gains the "robot_add_ammo_buff"
        /// intrinsic ability, and a sword has its FireScale set to 1.2. Other kinds are left
        /// unchanged.
        /// </summary>
        public static void OnChangeWeapon(KeyValue data, AbilityBase e, Unit2 t){
            HeroWeaponCmp weaponCmp = e.GetCasterUnit().GetController().GetComponent<HeroWeaponCmp>();
            if(weaponCmp != null){
                WeaponItem wp = weaponCmp.GetWeapon(0);
                if(wp.WeaponKind == Rebellion.Item.WeaponKind.Pistol){
                    try{
                        Dictionary<string, KeyValue> abs = ConfigManager.Instance.GetAbilities("Item/item_abilities");
                        string abName = "robot_add_ammo_buff";
                        KeyValue item = abs[abName];
                        // The guard stops the buff from being added again each time the pistol is
                        // equipped.
                        if(!wp.HasIntrinsicAbility(abName)){
                            wp.AddIntrinsicAbilityData(item);
                        }
                    }catch(System.Exception ee){
                        Debug.LogError(e.ToString() + "," + ee.StackTrace);                        
                    }
                }else if(wp.WeaponKind == Rebellion.Item.WeaponKind.Sword){
                    MonoBehaviour itemName = Singleton<InstanceIdRegistry>.Instance.GetItem(wp.InstanceId);
                    if(itemName != null){     
                        FireCmp fireCmp = itemName.GetComponent<FireCmp>();
                        if(fireCmp != null){
                            fireCmp.FireScale = 1.2f;
                        }
                    }
                }
            }
        }
    }
}
