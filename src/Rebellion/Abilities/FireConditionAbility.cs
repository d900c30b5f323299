/*
 * Branches on whether the auxiliary unit carries the Fire attribute. If it does, the OnTrue
 * actions run on every resolved target; otherwise the OnFalse actions do. Both branches resolve
 * targets from the same target data, and each borrows and returns its own pooled list. Initialize
 * forwards to both child lists, so each is ready whichever branch fires.
 */
using System.Collections.Generic;
using KVLib;
using UnityEngine;

namespace Rebellion.Abilities
{
    public sealed class FireConditionAbility : AbilityAction2
    {
        private List<AbilityAction2> trueActions;

        private List<AbilityAction2> falseActions;

        private string condition;

        public FireConditionAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            KeyValue onTrueKv = config["OnTrue"];
            // Each branch list stays null when its block is missing. That branch then does
            // nothing, although targets are still resolved.
            if (onTrueKv != null)
            {
                trueActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onTrueKv, trueActions, context);
            }
            KeyValue onFalseKv = config["OnFalse"];
            if (onFalseKv != null)
            {
                falseActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFalseKv, falseActions, context);
            }
        }

        public override void Execute(Unit2 caster = null)
        {
            bool onFire = false;
            UnitModifierCmp unitModifierCmp = context.GetAuxUnit().GetSceneComponent<UnitModifierCmp>();
            // Fire is tested as a bit flag: if CombinedAttributes holds Fire among other bits, the
            // AND is still nonzero. A missing modifier component counts as not on fire and leads
            // to the OnFalse branch.
            if (unitModifierCmp != null && (unitModifierCmp.CombinedAttributes & AbilityAttribute.Fire) != 0)
            {
                onFire = true;
            }
            if (onFire)
            {
                List<AbilityTarget> targets = global::Utils.ListPool<AbilityTarget>.Get();
                TargetResolver.ResolveTargets(targets, targetData, owner, context, caster);
                foreach (AbilityTarget target in targets)
                {
                    // Each action receives the resolved target, so with three non-null targets
                    // the list runs three times, once on each.
                    if (target.TargetUnit != null && trueActions != null)
                    {
                        foreach (AbilityAction2 action in trueActions)
                        {
                            action.Execute(target.TargetUnit);
                        }
                    }
                }
                global::Utils.ListPool<AbilityTarget>.Release(targets);
                // Returning here keeps the false branch below from running after the true one. The
                // pooled list is released before leaving.
                return;
            }
            List<AbilityTarget> targets2 = global::Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets2, targetData, owner, context, caster);
            foreach (AbilityTarget target2 in targets2)
            {
                // Targets whose unit is null are skipped, and each OnFalse action gets the target
                // unit rather than the caster.
                if (target2.TargetUnit != null && falseActions != null)
                {
                    foreach (AbilityAction2 action2 in falseActions)
                    {
                        action2.Execute(target2.TargetUnit);
                    }
                }
            }
            global::Utils.ListPool<AbilityTarget>.Release(targets2);
        }

        public override void Initialize()
        {
            if (trueActions != null)
            {
                foreach (AbilityAction2 action in trueActions)
                {
                    action.Initialize();
                }
            }
            if (falseActions != null)
            {
                foreach (AbilityAction2 action2 in falseActions)
                {
                    action2.Initialize();
                }
            }
        }
    }
}
