/*
 * Lowers the stack count of a named modifier on each resolved target. It matches only the copy
 * applied by the casting unit through this ability. Stack defaults to 1 when the config omits it.
 */
using System.Collections.Generic;
using KVLib;
using UnityEngine;

namespace Rebellion.Abilities
{
    public sealed class ModifierStackAbility : AbilityAction2
    {
        private string modifierName;

        private int stack = 1;

        public ModifierStackAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetInt(config["Stack"], ref stack);
            // A missing ModifierName only logs an error; construction continues with the name
            // unset.
            if (!owner.TryGetString(config["ModifierName"], ref modifierName))
            {
                Debug.LogError("No ModifierName");
            }
        }

        public override void Execute(Unit2 caster = null)
        {
            List<AbilityTarget> targets = global::Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, caster);
            foreach (AbilityTarget target in targets)
            {
                Ability2 modifier = target.TargetUnit.GetSceneComponent<UnitModifierCmp>().GetModifierByNameAndCasterAndAbility(modifierName, context.GetCasterUnit(), owner);
                // Targets without a matching modifier are skipped.
                if (modifier != null)
                {
                    modifier.ReduceStack(stack);
                }
            }
            global::Utils.ListPool<AbilityTarget>.Release(targets);
        }
    }
}
