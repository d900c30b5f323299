/*
 * Applies a nested list of actions to every target that the action's own Target block resolves to.
 * The constructor builds the children from the "Action" block. Execute resolves targets into a
 * pooled list and then runs each child against each target's unit, and Initialize forwards to the
 * children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using KVLib;
using Utils;

namespace Rebellion.Abilities
{
    /// <summary>
    /// ActOnTarget
    /// </summary>
    public sealed class ActOnTarget : AbilityAction2
    {
        private List<AbilityAction2> actions;

        // 构造
        public ActOnTarget(string type, KeyValue keyValue, AbilityBase ability)
            : base(type, keyValue, ability)
        {
            // ActOnTarget
            KeyValue action = keyValue["Action"];
            if (action != null)
            {
                actions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(action, actions, context);
            }
        }

        public override void Execute(Unit2 unit = null)
        {
            // Without an Action block the method returns before resolving any targets or taking a
            // list from the pool.
            if (actions == null)
            {
                return;
            }
            // Action
            List<AbilityTarget> targets = ListPool<AbilityTarget>.Get();
            // The list is borrowed from ListPool and must go back through Release once the loops
            // end; the incoming unit is passed so the Target block can be resolved relative to it.
            TargetResolver.ResolveTargets(targets, targetData, owner, context, unit);
            // Iteration is target-major: with 2 targets and 3 actions, all 3 actions run on the
            // first target before any action runs on the second, for 6 Execute calls in total.
            foreach (var target in targets)
            {
                foreach (var action in actions)
                {
                    action.Execute(target.TargetUnit);
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }

        public override void Initialize()
        {
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    action.Initialize();
                }
            }
        }
    }
}
