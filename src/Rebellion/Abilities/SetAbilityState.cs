/*
 * Turns a named flag on or off on a named ability of every unit that the Target block resolves to.
 * The ability name, flag name and on/off value are read once in the constructor. Execute looks
 * each target unit's ability up by name and calls SetFlag on it, which is what the AbilityHasState
 * condition reads back through HasFlag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using KVLib;
using Utils;

namespace Rebellion.Abilities
{
    public sealed class SetAbilityState : AbilityAction2
    {
        private string abilityName;
        private string stateName;
        private bool enabled;

        // 构造
        public SetAbilityState(string type, KeyValue keyValue, AbilityBase ability)
            : base(type, keyValue, ability)
        {
            abilityName = keyValue["Ability"].Value;
            stateName = keyValue["State"].Value;
            // "On" defaults to true; only the text "false", in any casing, turns the flag off, so
            // a missing key or values such as "0" or "no" all set it on.
            enabled = true;
            KeyValue on = keyValue["On"];
            if (on != null)
            {
                if (string.Equals(on.Value, "false", StringComparison.OrdinalIgnoreCase))
                {
                    enabled = false;
                }
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            List<AbilityTarget> targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, unit);
            foreach (var target in targets)
            {
                AbilityCmp abilityCmp = target.TargetUnit.GetSceneComponent<AbilityCmp>();
                // Targets without an AbilityCmp, or without an ability of that name, are passed
                // over without error.
                if (abilityCmp != null)
                {
                    Ability3 ability = abilityCmp.GetAbilityByName(abilityName);
                    if (ability != null)
                    {
                        ability.SetFlag(stateName, enabled);
                    }
                }
            }
            // The pooled list is returned after the loop so that ListPool can hand it out again.
            ListPool<AbilityTarget>.Release(targets);
        }
    }
}
