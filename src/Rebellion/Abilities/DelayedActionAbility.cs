/*
 * Schedules a list of child actions to run after Delay seconds, using a coroutine on the auxiliary
 * unit's controller. Initialize cancels the pending run and then initializes the children, so a
 * reset drops any actions not yet fired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KVLib;
using UnityEngine;
using Rebellion;

namespace Rebellion.Abilities
{
    public sealed class DelayedActionAbility : AbilityAction2
    {
        private float delay;

        private List<AbilityAction2> actions;

        private Coroutine coroutine;

        public DelayedActionAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetFloat(config["Delay"], ref delay);
            KeyValue keyValue = config["Action"];
            if (keyValue != null)
            {
                actions = new List<AbilityAction2>();
                TargetResolver.LoadComponents(keyValue, actions, context);
            }
        }

        public override void Execute(Unit2 caster = null)
        {
            if (actions != null)
            {
                // Nothing is scheduled when no Action block was configured. The field keeps only
                // the latest coroutine, so Initialize can stop that one alone.
                coroutine = context.GetAuxUnit().GetController().StartCoroutine(ExecuteDelayed(caster));
            }
        }

        private IEnumerator ExecuteDelayed(Unit2 caster)
        {
            // With Delay absent the field stays 0. The caster captured at Execute time is passed
            // to each child when the wait ends.
            yield return new WaitForSeconds(delay);
            foreach (AbilityAction2 action in actions)
            {
                action.Execute(caster);
            }
            yield break;
        }

        public override void Initialize()
        {
            if (coroutine != null)
            {
                Unit2 unit = context.GetAuxUnit();
                // The stop is skipped when no auxiliary unit is available, but the children are
                // still initialized below.
                if (unit != null)
                {
                    unit.GetController().StopCoroutine(coroutine);
                }
            }
            if (actions != null)
            {
                foreach (AbilityAction2 action in actions)
                {
                    action.Initialize();
                }
            }
        }
    }
}
