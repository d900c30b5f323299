/*
 * Runs one of two lists of child actions, picked by the caster's armor. Both lists are built from
 * the OnTrue and OnFalse config keys through TargetResolver.LoadComponents and share this action's
 * context. Execute picks the true branch only when a target is passed and the caster's ArmorCmp
 * reports an ArmorValue of exactly 0. Every child in the chosen branch then receives the same
 * target. Initialize forwards to every child in both branches.
 */
using System.Collections.Generic;

using KVLib;

using UnityEngine;

using Utils;

namespace Rebellion.Abilities
{
    
    public sealed class ArmorBranchAbility : AbilityAction2
    {
        /// <summary>
        /// Null when the config has no OnTrue key; every loop below checks for null first.
        /// </summary>
        private List<AbilityAction2> onTrueActions;
        private List<AbilityAction2> onFalseActions;

        public ArmorBranchAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            var onTrueKv = data["OnTrue"];
            if (onTrueKv != null)
            {
                onTrueActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onTrueKv,onTrueActions, context);
            }
            
            var onFalseKv = data["OnFalse"];
            if (onFalseKv != null)
            {
                onFalseActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFalseKv,onFalseActions, context);
            }
        }

        public override void Execute(Unit2 target = null)
        {
            // Stays false when no target is passed, so a call without a target always takes the
            // OnFalse branch, even if the caster's armor is 0.
            bool condition = false;

            if (target != null)
            {
                var caster = context.GetCasterUnit();
                // The armor read comes from the caster, not from the target. A caster without an
                // ArmorCmp also falls through to the OnFalse branch.
                var armorCmp = caster.GetSceneComponent<ArmorCmp>();
                if (armorCmp != null && armorCmp.Armor.ArmorValue == 0)
                {
                    condition = true;
                }
            }
        
            
            if (condition)
            {
                if (onTrueActions != null)
                {
                    foreach (var action in onTrueActions)
                    {
                        action.Execute(target);
                    }
                }
            }
            else
            {
                if (onFalseActions != null)
                {
                    foreach (var action in onFalseActions)
                    {
                        action.Execute(target);
                    }
                }
            }
            

        }

        /// <summary>
        /// Resets children in both branches, whichever one ran last.
        /// </summary>
        public override void Initialize()
        {
            if (onTrueActions != null)
            {
                foreach (var action in onTrueActions)
                {
                    action.Initialize();
                }
            }
            
            if (onFalseActions != null)
            {
                foreach (var action in onFalseActions)
                {
                    action.Initialize();
                }
            }
        }
    }

}
