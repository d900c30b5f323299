/*
 * Static handlers for a robot hero. The start and after hooks raise MarkerGolf and MarkerFoxtrot
 * on the caster's modifiers, OnHurt shortens a named cooldown after a large enough hit, and
 * OnChangeWeapon reacts to the weapon in slot 0. AddDamageHook and DamageHook form a shield. The
 * hook reads the remaining shield from the target's context, absorbs damage from it, and once the
 * shield is spent removes the absorb modifier and unsubscribes itself.
 */
using KVLib;
using Rebellion.Item;
using System;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
    public class RobotAbility
    {
        /// <summary>
        /// Context key for the shield amount; DamageHook reads it as an int and writes back what is
        /// left.
        /// </summary>
        private const string ShieldCount = "remaining_shield";
        public static void MainAbilityStart(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            UnitController source = abilityBase.GetCasterUnit().GetController();
            var eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize(source.Data);
            source.Modifier.ForEach((modifier) => modifier.RaiseEvent(ModifierTokens.MarkerGolf, eventArgs));
            ObjectPool<UnitEventArgs>.Release(eventArgs);
        }

        public static void MainAbilityAfter(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            UnitController source = abilityBase.GetCasterUnit().GetController();
            var eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize(source.Data);
            source.Modifier.ForEach((modifier) => modifier.RaiseEvent(ModifierTokens.MarkerFoxtrot, eventArgs));
            ObjectPool<UnitEventArgs>.Release(eventArgs);
        }       

        public static void OnHurt(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            int damageCount = 1;
            abilityBase.GetParamReader().TryGetSpecialInt("damageCount", ref damageCount);
            int reduce = 1;
            abilityBase.GetParamReader().TryGetSpecialInt("reduce", ref reduce);
            // The incoming hit is read from the ability's "Damage" modifier entry, cast to
            // DamageInfo.
            var dameagaData = (abilityBase.Modifiers.Get("Damage") as DamageInfo);
            // Example: with damageCount 5, a hit totalling 7 advances the cooldown by reduce,
            // while a hit of 3 does nothing. Both values default to 1.
            if (dameagaData.Total >= damageCount)
            {
                UnitController source = abilityBase.GetCasterUnit().GetController();
                Ability3 context = abilityBase.GetParamReader();
                var name = "";
                context.TryGetSpecialString("ability_name", ref name);
                var ability = source.GetComponent<AbilityCmp>().GetAbilityByName(name);
                ability.AdvanceCooldown(reduce);
            }
        }

        public static void OnChangeWeapon(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            UnitController source = abilityBase.GetCasterUnit().GetController();
            var weaponCmp = source.GetComponent<HeroWeaponCmp>();
            if (weaponCmp != null)
            {
                var weapon = weaponCmp.GetWeapon(0);
                // For a rifle, the ammo buff ability is added to the weapon only if the weapon
                // lacks it, so repeated weapon changes don't stack it.
                if (weapon.WeaponKind == WeaponKind.Rifle)
                {
                    try
                    {
                        var abilities = ConfigManager.Instance.GetAbilities("Item/item_abilities");
                        var abilityName = "robot_add_ammo_buff";
                        var ability = abilities[abilityName];
                        if (!weapon.HasIntrinsicAbility(abilityName))
                        {
                            weapon.AddIntrinsicAbilityData(ability);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the config lookup or from adding the ability is
                        // logged, and the handler returns normally.
                        Debug.LogError(abilityBase.ToString() + "," + ex.StackTrace);
                    }                    
                }
                else if (weapon.WeaponKind == WeaponKind.Sword)
                {
                    // For a sword, the effect object is found by the weapon's instance id, and its
                    // fire is scaled to 1.2.
                    var fxObj = Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId);
                    if (fxObj != null)
                    {
                        var fireCmp = fxObj.GetComponent<FireCmp>();
                        if (fireCmp != null)
                        {
                            fireCmp.FireScale = 1.2f;
                        }
                    }
                }
            }
        }

        public static void AddDamageHook(KeyValue data, AbilityBase abilityBase, UnitController target)
        {
            // Each call adds one more subscription. DamageHook removes itself on the hit that spends
            // the shield, but stays subscribed while the shield is 0 or less.
            abilityBase.GetCasterUnit().GetSceneComponent<HurtHealthCmp>().IncomingDamageHook += DamageHook;
        }

        public static float DamageHook(Unit2 attacker, Unit2 target, DamageInfo damage)
        {
            UnitController sourceCtrl = target.GetController();
            var shield = (int)sourceCtrl.GetContext(ShieldCount);
            // With no shield left, the absorb modifier is dropped and the damage passes through
            // unchanged.
            if (shield <= 0)
            {
                sourceCtrl.GetComponent<UnitModifierCmp>().RemoveModifierByNameAndCaster("modifier_absorb_damage", target);
                return damage.Total;
            }
            float value = damage.Total;
            // Example: a shield of 30 and a hit of 50 returns 20, removes the absorb modifier and
            // unsubscribes; a hit of 10 returns 0 and stores 20 as the new shield.
            if (shield <= damage.Total)
            {
                var modifierCmp = sourceCtrl.GetComponent<UnitModifierCmp>();
                value = damage.Total - shield;
                modifierCmp.RemoveModifierByNameAndCaster("modifier_absorb_damage", target);
                sourceCtrl.GetComponent<HurtHealthCmp>().IncomingDamageHook -= DamageHook;
            }
            else
            {
                value = 0;
                // The damage is truncated to an int before subtracting, so a hit of 10.7 lowers a
                // shield of 30 to 20.
                sourceCtrl.SetContext(ShieldCount, shield - (int)damage.Total);
            }
            return value;
        }
    }
}
