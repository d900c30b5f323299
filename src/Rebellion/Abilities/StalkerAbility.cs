/*
 * Handlers for a stalker hero. The start and after hooks raise MarkerGolf and MarkerFoxtrot on
 * each modifier of the caster, and RemoveFirePoison clears fire and poison effects from the
 * caster.
 */
using KVLib;
using Rebellion.Item;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
    public class StalkerAbility
    {
        public static void BuffBonus(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
        }

        public static void MainAbilityStart(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            UnitController source = abilityBase.GetCasterUnit().GetController();
            var eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize(source.Data);
            // The pooled args go back to the pool only after every modifier has handled the event.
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

        public static void RemoveFirePoison(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            try
            {
                UnitController source = abilityBase.GetCasterUnit().GetController();
                var unitModifierCmp = source.GetComponent<UnitModifierCmp>();
                // A caster without a UnitModifierCmp is left unchanged.
                if (unitModifierCmp == null)
                {
                    return;
                }
                // A modifier matches when its current attributes carry either the Fire or the
                // Poison flag. Each match is told to remove itself with false and is then dropped
                // from the list in the same pass.
                unitModifierCmp.GetModifiers().RemoveAll((modifier) =>
                {
                    if ((modifier.CurrentAttributes & AbilityAttribute.Fire) != 0 ||
                    (modifier.CurrentAttributes & AbilityAttribute.Poison) != 0)
                    {
                        modifier.Remove(false);
                        return true;
                    }
                    return false;
                });
            }
            catch (Exception ex)
            {
                // Any exception during removal is logged and not rethrown.
                Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }            
        }
    }
}
