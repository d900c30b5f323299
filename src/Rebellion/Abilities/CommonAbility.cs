/*
 * Applies a timed damage-reduction modifier to every resolved target, but only from the ability's
 * second revision onward.
 */
using System.Collections.Generic;
using DG.Tweening;
using KVLib;
using UnityEngine;
using UnityEngine.UI;
using Rebellion.Util;
using Rebellion.UI.Processor;
using Rebellion.Item;
using Rebellion.TD;

namespace Rebellion.Abilities
{
    public static class CommonAbility
    {
        public static void DamageReduction(KeyValue data, AbilityBase e, UnitController t)
        {
            Ability3 ab = e.GetParamReader();
            // At revision 1 or lower, the ability has no effect.
            if (ab.GetRevision() <= 1)
            {
                return;
            }

            // If "reduction_duration" is absent, the duration stays at 0.
            float duration = 0;
            ab.TryGetSpecialFloat("reduction_duration", ref duration);
            // The pooled list is filled by the resolver from data["Target"] and returned to the
            // pool once every target has its modifier.
            List<AbilityTarget> list = Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], ab, e, null);
            foreach (var unit in list)
            {
               Ability2 damageReductionMod = ab.CreateModifier(e.GetCasterUnit(), unit.TargetUnit, "modifier_damage_reduction");
                damageReductionMod.DurationSeconds = duration;
                unit.TargetUnit.GetSceneComponent<UnitModifierCmp>().AddModifier(damageReductionMod);
            }
            Utils.ListPool<AbilityTarget>.Release(list);
        }
    }
}
