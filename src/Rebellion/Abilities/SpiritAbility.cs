/*
 * ReduceCD advances the cooldown of a named ability on the caster by a fixed half second.
 * AddMinionLaserAbility gives each resolved target a laser ability built from the spirit ability
 * config.
 */
using KVLib;
using Rebellion;
using Rebellion.Item;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
    public class SpiritAbility
    {
        public static void ReduceCD(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            UnitController source = abilityBase.GetCasterUnit().GetController();
            // The name comes straight from the data's "Ability" value, with no parameter lookup.
            var abilityName = data["Ability"].Value;
            var ability = source.GetComponent<AbilityCmp>().GetAbilityByName(abilityName);
            ability.AdvanceCooldown(0.5f);
        }

        public static void AddMinionLaserAbility(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], abilityBase.GetParamReader(), abilityBase, target);
            foreach (AbilityTarget abilityTarget in list)
            {
                // A target without a unit ends the whole method, so later targets get no ability.
                if (abilityTarget.TargetUnit == null)
                {
                    return;
                }
                else
                {
                    AbilityCmp abilityCmp = abilityTarget.TargetUnit.GetSceneComponent<AbilityCmp>();
                    KeyValue ability = ConfigManager.Instance.GetAbility("Hero/spirit_abilities", "minion_shoot_laser");
                    // A new Ability3 is built for each target from the same config entry and is
                    // owned by that target's unit.
                    Ability3 minionAbility = new Ability3(ability.Key, ability, abilityTarget.TargetUnit, -1);
                    abilityCmp.AddAbility(minionAbility);
                }
            }
            ListPool<AbilityTarget>.Release(list);
        }
    }
}
