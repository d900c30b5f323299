/*
 * Kills every resolved target through its DeathComponent, with the Remove setting deciding the
 * last argument passed to Die.
 */
using System.Collections.Generic;
using KVLib;
using UnityEngine;

namespace Rebellion.Abilities
{
    public sealed class RemoveTargetsAbility : AbilityAction2
    {
        private bool remove;

        public RemoveTargetsAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetBool(config["Remove"], ref remove);
        }

        public override void Execute(Unit2 caster = null)
        {
            List<AbilityTarget> targets = global::Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, caster);
            foreach (AbilityTarget target in targets)
            {
                // Remove is inverted here, so a config without Remove leaves it false and passes
                // true. Both other Die arguments are null.
                target.TargetUnit.GetSceneComponent<DeathComponent>().Die(null, null, !remove);
            }
            global::Utils.ListPool<AbilityTarget>.Release(targets);
        }
    }
}
