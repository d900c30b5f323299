/*
 * Branches an ability on one of its owner's named flags. The constructor reads "State" and builds
 * separate child action lists from the optional OnTrue and OnFalse blocks. Execute checks the flag
 * and runs only the matching list, handing each child the same unit it was given, and Initialize
 * forwards to the children of both lists.
 */
using System.Collections.Generic;
using UnityEngine;

using KVLib;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// AbilityHasState
    /// 技能拥有状态
    /// </summary>
    public sealed class AbilityHasStateCondition : AbilityAction2
    {
        private string stateName;
        /// <summary>
        /// Null means the block was absent; Execute and Initialize then skip that branch, so a
        /// false flag with no OnFalse block does nothing.
        /// </summary>
        private List<AbilityAction2> onTrueActions = null;
        private List<AbilityAction2> onFalseActions = null;

        // 构造
        public AbilityHasStateCondition(string type, KeyValue keyValue, AbilityBase ability)
            : base(type, keyValue, ability)
        {
            // Unlike OnTrue and OnFalse, this entry is dereferenced without a null check, so the
            // "State" key must be present.
            stateName = keyValue["State"].Value;

            KeyValue onTrue = keyValue["OnTrue"];
            if (onTrue != null)
            {
                onTrueActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onTrue, onTrueActions, context);
            }

            KeyValue onFalse = keyValue["OnFalse"];
            if (onFalse != null)
            {
                onFalseActions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(onFalse, onFalseActions, context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            // The flag is read again on every Execute rather than cached, so a change made through
            // SetFlag between two runs is seen on the next call.
            if (owner.HasFlag(stateName))
            {
                if (onTrueActions != null)
                {
                    foreach (var action in onTrueActions)
                    {
                        action.Execute(unit);
                    }
                }
            }
            else
            {
                if (onFalseActions != null)
                {
                    foreach (var action in onFalseActions)
                    {
                        action.Execute(unit);
                    }
                }
            }
        }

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
