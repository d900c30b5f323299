/*
 * Applies one or more named modifiers to each resolved target, either to the weapon in slot 0 of
 * the target's WeaponCmp or to the target's UnitModifierCmp. The constructor parses the
 * '|'-separated ModifierName list, an optional Duration and a BaseClass entry that picks between
 * those two paths. Execute rents a pooled target list and fills it through TargetResolver. It then
 * creates each modifier from owner.ModifierData and adds it. Weapon modifiers get handlers that
 * take them off again on unequip and, optionally, when the owner is disposed. Unit modifiers may
 * get a Duration override and a DurationMultiplier of 2.
 */
using UnityEngine;
using System;
using KVLib;
using Rebellion.Item;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// 单位获得属性加强
    /// </summary>
    public sealed class ModifierAbility : AbilityAction2
    {
        /// <summary>
        /// Names from the ModifierName entry split on '|'; for example "A|B" gives two names, each
        /// created and added separately for every target, and an empty segment stays in the array
        /// and is looked up like any other name.
        /// </summary>
        string[] ModifierNames;
        /// <summary>
        /// Seconds written to DurationSeconds of unit modifiers only when greater than 0; the
        /// weapon path never reads it.
        /// </summary>
        float Duration;
        /// <summary>
        /// True only when BaseClass is exactly "Item" (case-sensitive ordinal match), which selects
        /// the weapon path in Execute; any other value keeps the "Unit" default and the
        /// unit-modifier path.
        /// </summary>
        bool isItemCheck = false;
        public ModifierAbility(string assetBundleName, KeyValue keyValue, AbilityBase abilitySystem) : base(assetBundleName, keyValue, abilitySystem)
        {
            var modifierStr = data["ModifierName"].Value;

            ModifierNames = modifierStr.Split('|');

            ValueReader.ReadFloat(keyValue["Duration"], ref this.Duration);

            string baseClass = "Unit";
            ValueReader.ReadString(keyValue["BaseClass"], ref baseClass);
            isItemCheck = baseClass.Equals("Item", System.StringComparison.Ordinal);
        }

        /// <summary>
        /// 加强单位属性
        /// </summary>
        public override void Execute(Unit2 Initiator = null)
        {
            var targets = Utils.ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, Initiator);

            for ( var i = 0 ; i < targets.Count ; i ++ )
            {
                var target = targets[i];

                if (target.TargetUnit == null)
                {
                    continue;
                }
                if (isItemCheck)
                {
                    var weaponCmp = target.TargetUnit.GetSceneComponent<WeaponCmp>();
                    if (!weaponCmp)
                    {
                        continue;
                    }
                    // Only the weapon in slot 0 receives the modifiers; targets without a
                    // WeaponCmp were already skipped above.
                    var weapon = weaponCmp.GetWeapon(0);
                    for (int n = 0; n < ModifierNames.Length; n++)
                    {
                        string modifierName = ModifierNames[n];
                        // Modifier data is looked up by name in owner.ModifierData.
                        // ItemAbility.Create returning null skips only that name.
                        var modifierdata = owner.ModifierData[modifierName];
                        var dataModifier = ItemAbility.Create(weapon, modifierName, null, modifierdata);

                        if (dataModifier == null)
                        {
                            Debug.Log("Didn't find modifier " + modifierName);
                            continue;
                        }
                        KeyValue rora = modifierdata["RORA"];
                        EventHandler eventAutoRemove = null;

                        // A RORA value of "true" (any case) adds a handler on owner.Disposing
                        // that takes this modifier off the weapon when that event is raised.
                        if (rora != null)
                        {
                            bool isRORAEffect = false;
                            if (string.Equals( rora.Value , "true" , System.StringComparison.OrdinalIgnoreCase) )
                            {
                                isRORAEffect = true;
                            }
                            if (isRORAEffect)
                            {
                                eventAutoRemove = (object sender, EventArgs e) =>
                                {
                                    if (weapon != null)
                                    {
                                        weapon.RemoveModifier(dataModifier);
                                    }
                                };
                                owner.Disposing += eventAutoRemove;
                            }
                        }
                        weapon.AddModifier(dataModifier);
                        //Actionの状態を一回リセットして次の段取りを踏む
                        Action<Item.WeaponItem> removeModifier = null;
                        
                        // The delegate is declared as null first so the lambda can refer to
                        // itself. On the first UnEquipWeaponEvent it removes this modifier from
                        // the slot-0 weapon, whatever item the event passes, and then
                        // unsubscribes. Each added modifier is therefore removed once.
                        removeModifier = (item) =>
                        {
                            weapon.RemoveModifier(dataModifier);
                            weaponCmp.UnEquipWeaponEvent -= removeModifier;
                        };
                        weaponCmp.UnEquipWeaponEvent += removeModifier;

                    }
                }
                else
                {
                    var modifierCmp = target.TargetUnit.GetSceneComponent<UnitModifierCmp>();
                    // A missing or Locked UnitModifierCmp skips the target entirely, so no
                    // modifier is even created for it.
                    if (modifierCmp && !modifierCmp.Locked)
                    {
                        for (int n = 0; n < ModifierNames.Length; n++)
                        {
                            string modifierName = ModifierNames[n];
                            // Each modifier is created with the context's caster as source, the
                            // target unit and this ability's owner, from the ModifierData entry of
                            // the same name.
                            var dataModifier = Ability2.Create(context.GetCasterUnit(), target.TargetUnit, modifierName, owner, owner.ModifierData[modifierName]);
                            if (dataModifier == null)
                            {
                                Debug.Log("Didn't find modifier " + modifierName);
                                continue;
                            }

                            // With Duration 0 or less, DurationSeconds is left as Ability2.Create
                            // set it and the multiplier check below is skipped.
                            if (Duration > 0)
                            {
                                dataModifier.DurationSeconds = Duration;
                                var src = owner.GetCaster();
                                if (src != null)
                                {
                                    // The multiplier is only set when Duration > 0, the source has
                                    // ControllMultiplier, and the modifier's Stun entry has
                                    // Enabled set.
                                    if (src.HasStatus(UnitState2.ControllMultiplier))
                                    {
                                        var modDic = dataModifier.GetStates();
                                        if (modDic != null)
                                        {
                                            if (modDic.ContainsKey(UnitState2.Stun))
                                            {
                                                if (modDic[UnitState2.Stun].Enabled)
                                                {
                                                    dataModifier.DurationMultiplier = 2;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            //添加效果
                            modifierCmp.AddModifier(dataModifier);
                        }
                    }
                }
            }

            // The pooled list is handed back only after every target is handled, so no reference
            // to it may be kept beyond this call.
            Utils.ListPool<AbilityTarget>.Return(targets);
        }
    }
}
