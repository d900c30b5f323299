/*
 * Holds a unit's abilities as an ordered list and remembers the most recently added non-passive
 * one as its primary ability. Item abilities are built from an item's intrinsic and random
 * key-value entries. Entries whose BaseClass is "Item" (any case) are skipped. Each ability gets
 * passive modifiers applied against the controller's data, then goes through AddAbility, which
 * also reports its name to the CollectionManager. Removal looks abilities up by name, and
 * optionally by owning item, then releases them. Clear runs when the unit is destroyed; it
 * releases every ability and empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.Abilities;
using Rebellion.Item;

namespace Rebellion
{
    public sealed class AbilityCmp : UnitComponent, IBulletEvents, IDestroyListener
    {
        /// <summary>
        /// Set only in AddAbility. RemoveAbility and Clear leave it as it is, so it can still refer
        /// to an ability that is no longer in the list.
        /// </summary>
        public Ability3 PrimaryAbility
        {
            get
            {
                return primaryAbility;
            }
        }

        private Ability3 primaryAbility;

        public List<Ability3> GetAbilities()
        {
            return abilities;
        }

        /// <summary>
        /// Insertion order is kept, and duplicates are allowed, so name lookups return the earliest
        /// match.
        /// </summary>
        private List<Ability3> abilities = new List<Ability3>();

        public void OnDestroyed(Unit2 unit, bool immediate)
        {
            Clear();
        }

        public void Clear()
        {
            foreach (Ability3 ability in abilities)
            {
                // Every ability is released before the list is emptied, so none is dropped without
                // Release.
                ability.Release();
            }
            abilities.Clear();
        }

        public void AddAbility(Ability3 ability)
        {
            abilities.Add(ability);
            // Passive abilities never change the primary. A later non-passive ability replaces an
            // earlier one.
            if (!ability.IsPassive)
            {
                primaryAbility = ability;
            }
            // Runs for every ability added, including repeats of the same name.
            ModuleLocator.Get<CollectionManager>().AddAbility(ability.AbilityName);
        }

        /// <summary>
        /// Intrinsic entries get slot -1 and AbilityScope.Item, and a failed construction is logged
        /// and skipped. Random entries run only when includeRandom is true and get their array
        /// index and AbilityScope.Random. They have no try block, so an exception there propagates
        /// to the caller.
        /// </summary>
        public void AddItemAbility(Item.Item item, bool includeRandom)
        {
            if (item.IntrinsicAbilityDatas != null)
            {
                foreach (KVLib.KeyValue abilityKv in item.IntrinsicAbilityDatas)
                {
                    KVLib.KeyValue baseClassKv = abilityKv["BaseClass"];
                    // A missing BaseClass still counts as an ability. Only a BaseClass equal to
                    // "Item" ignoring case is skipped, so "ITEM" is skipped but "Items" is not.
                    if (baseClassKv == null || !string.Equals(baseClassKv.Value, "Item", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            Ability3 ability = new Ability3(abilityKv.Key, abilityKv, item, -1)
                            {
                                Owner = AbilityScope.Item
                            };
                            // Passive modifiers are applied before AddAbility, so the ability is
                            // never in the list without them.
                            ability.ApplyPassiveModifiers(controller.Data);
                            AddAbility(ability);
                        }
                        catch (Exception e)
                        {
                            Debug.LogErrorFormat("Failed to add ability {0}:{1}", abilityKv.Key, e.Message);
                        }
                    }
                }
            }
            if (includeRandom && item.RandomAbilityDatas != null)
            {
                for (int i = 0; i < item.RandomAbilityDatas.Length; i++)
                {
                    KVLib.KeyValue randomAbilityKv = item.RandomAbilityDatas[i];
                    if (randomAbilityKv != null)
                    {
                        Debug.Log("Item ability " + randomAbilityKv.Key);

                        KVLib.KeyValue baseClassKv = randomAbilityKv["BaseClass"];
                        if (baseClassKv == null || string.Compare(baseClassKv.Value, "Item", StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            // The index i is passed even when earlier slots are null. For example,
                            // with slots [a, null, c], the ability from c is built with index 2.
                            Ability3 randomAbility = new Ability3(randomAbilityKv.Key, randomAbilityKv, item, i)
                            {
                                Owner = AbilityScope.Random
                            };
                            randomAbility.ApplyPassiveModifiers(controller.Data);
                            AddAbility(randomAbility);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both for a BaseClass of "Item" and for a construction failure, which is
        /// logged with its stack trace. Otherwise it returns the added ability. Owner is always
        /// AbilityScope.Item here, whatever randomIndex is.
        /// </summary>
        public Ability3 AddItemAbility(Item.Item item, KVLib.KeyValue abilityData, int randomIndex = -1)
        {
            try
            {
                KVLib.KeyValue baseClassKv = abilityData["BaseClass"];
                if (baseClassKv != null && string.Equals(baseClassKv.Value, "Item", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                Ability3 ability = new Ability3(abilityData.Key, abilityData, item, randomIndex)
                {
                    Owner = AbilityScope.Item
                };
                ability.ApplyPassiveModifiers(controller.Data);
                AddAbility(ability);
                return ability;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to add ability {0}:{1},{2}", abilityData.Key, e.Message, e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Uses the same BaseClass filter as AddItemAbility so it targets the same entries.
        /// Matching needs both the name and this item, so an ability of the same name granted by
        /// another item stays. Each entry removes at most one ability, the first match.
        /// </summary>
        public void RemoveItemAbility(Item.Item item, bool includeRandom)
        {
            if (item != null && (item.IntrinsicAbilityDatas != null))
            {
                foreach (KVLib.KeyValue abilityKv in item.IntrinsicAbilityDatas)
                {
                    KVLib.KeyValue baseClassKv = abilityKv["BaseClass"];
                    if (baseClassKv == null || !string.Equals(baseClassKv.Value, "Item", StringComparison.OrdinalIgnoreCase))
                    {
                        Ability3 ability = GetAbilityByName(abilityKv.Key, item);
                        if (ability != null)
                        {
                            RemoveAbility(ability);
                        }
                    }
                }
            }
            if (includeRandom && item != null && item.RandomAbilityDatas != null)
            {
                for (int i = 0; i < item.RandomAbilityDatas.Length; i++)
                {
                    KVLib.KeyValue randomAbilityKv = item.RandomAbilityDatas[i];
                    if (randomAbilityKv != null)
                    {
                        KVLib.KeyValue baseClassKv = randomAbilityKv["BaseClass"];
                        if (baseClassKv == null || !string.Equals(baseClassKv.Value, "Item", StringComparison.OrdinalIgnoreCase))
                        {
                            Ability3 randomAbility = GetAbilityByName(randomAbilityKv.Key, item);
                            if (randomAbility != null)
                            {
                                RemoveAbility(randomAbility);
                            }
                        }
                    }
                }
            }
        }

        public void RemoveItemAbility(Item.Item item, string abilityName)
        {
            Ability3 ability = GetAbilityByName(abilityName, item);
            if (ability != null)
            {
                RemoveAbility(ability);
            }
        }

        /// <summary>
        /// Release runs even if the ability was not in the list.
        /// </summary>
        public void RemoveAbility(Ability3 ability)
        {
            abilities.Remove(ability);
            ability.Release();
        }

        /// <summary>
        /// Ignores the owning item and removes the first ability with this name.
        /// </summary>
        public void RemoveAbility(string abilityName)
        {
            Ability3 ability = GetAbilityByName(abilityName);
            if (ability != null)
            {
                RemoveAbility(ability);
            }
        }

        public Ability3 GetAbilityByName(string abilityName)
        {
            if (abilities.Count < 1) return null;

            return abilities.Find((ability) => ability.AbilityName == abilityName);
        }

        public Ability3 GetAbilityByName(string abilityName, Item.Item item)
        {
            if (abilities.Count < 1) return null;

            // Both the name and the owning item must match. The first such ability in list order
            // is returned.
            return abilities.Find((ability) => ability.AbilityName == abilityName && ability.AbilityItem == item);
        }

        public void ForEach(Action<Ability3> action)
        {
            // Count is read on every pass, so abilities the action adds are visited too.
            for (int i = 0; i < abilities.Count; i++)
            {
                action(abilities[i]);
            }
        }

        public void LevelUpAbility(string abilityName)
        {
            // The name must be present; the first ability with it is the one incremented.
            GetAbilityByName(abilityName).IncrementRevision();
        }

        /// <summary>
        /// Death does nothing here. Abilities are released only by OnDestroyed or explicit removal.
        /// </summary>
        public void OnDead(Unit2 unit, Unit2 killer)
        {
        }
    }
}
