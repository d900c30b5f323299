/*
 * For each resolved target, checks whether the weapon in the configured slot has the configured
 * category. Depending on the answer, it runs the OnTrue or OnFalse actions with the unit passed to
 * Execute. Category and Slot both default to 0. lastResult is overwritten for every target, so
 * after Execute it reflects only the last target, and Initialize initializes just that branch.
 */
using System.Collections.Generic;
using KVLib;
using Rebellion.Item;
using Rebellion.Util;
using Utils;

namespace Rebellion.Abilities
{
    public class WeaponCategoryAbility : AbilityAction2
    {
        private int category, slot;
        private bool lastResult;
        /// <summary>
        /// Either list stays null when the config omits that branch; every use checks for null
        /// first.
        /// </summary>
        private List<AbilityAction2> onTrue, onFalse;

        public WeaponCategoryAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetInt(config["Category"], ref category);
            owner.TryGetInt(config["Slot"], ref slot);

            var branch = config["OnTrue"];
            if (branch != null)
            {
                onTrue = new List<AbilityAction2>();
                TargetResolver.LoadComponents(branch, onTrue, context);
            }

            branch = config["OnFalse"];
            if (branch != null)
            {
                onFalse = new List<AbilityAction2>();
                TargetResolver.LoadComponents(branch, onFalse, context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            var targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, unit);
            foreach (AbilityTarget target in targets)
            {
                WeaponItem weapon = target.TargetUnit.GetSceneComponent<WeaponCmp>().GetWeapon(slot);
                // An empty slot counts as a mismatch and takes the OnFalse branch.
                lastResult = weapon != null && weapon.Category == category;

                if (lastResult)
                {
                    if (onTrue != null)
                    {
                        foreach (AbilityAction2 action in onTrue)
                        {
                            // The actions get the Execute argument, not the target whose weapon
                            // was checked, so they run once per target with the same unit.
                            action.Execute(unit);
                        }
                    }
                }
                else
                {
                    if (onFalse != null)
                    {
                        foreach (AbilityAction2 action in onFalse)
                        {
                            action.Execute(unit);
                        }
                    }
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }

        /// <summary>
        /// Initializes only the branch chosen for the last target of the latest Execute. Before any
        /// Execute, lastResult is false, so OnFalse is initialized.
        /// </summary>
        public override void Initialize()
        {
            if (lastResult)
            {
                if (onTrue != null)
                {
                    foreach (AbilityAction2 action in onTrue)
                    {
                        action.Initialize();
                    }
                }
            }
            else
            {
                if (onFalse != null)
                {
                    foreach (AbilityAction2 action in onFalse)
                    {
                        action.Initialize();
                    }
                }
            }
        }
    }
}
