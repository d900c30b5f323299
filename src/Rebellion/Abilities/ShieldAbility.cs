/*
 * Turns on the shield of each resolved target and turns it off again after Duration seconds, which
 * defaults to 1. Each timer runs as a coroutine on that target's own controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KVLib;
using UnityEngine;
using Rebellion;

namespace Rebellion.Abilities
{
    public class ShieldAbility : AbilityAction2
    {
        private Coroutine coroutine;

        private float duration = 1f;

        public ShieldAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetFloat(config["Duration"], ref duration);
        }

        public override void Execute(Unit2 caster = null)
        {
            Unit2 unit = context.GetCasterUnit();
            List<AbilityTarget> targets = global::Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, caster);
            foreach (AbilityTarget target in targets)
            {
                ShieldCmp shield = target.TargetUnit.GetSceneComponent<ShieldCmp>();
                shield.EnableShield();
                // The delegate captures this iteration's shield local, so each timer disables its
                // own target's shield. The field is overwritten per target and ends up holding the
                // last coroutine started.
                coroutine = target.TargetUnit.GetController().StartCoroutine(WaitAndInvoke(duration, delegate
                {
                    shield.DisableShield();
                }));
            }
            global::Utils.ListPool<AbilityTarget>.Release(targets);
        }

        private IEnumerator WaitAndInvoke(float seconds, Action callback)
        {
            yield return new WaitForSeconds(seconds);
            callback();
            yield break;
        }

        public override void Initialize()
        {
            if (coroutine != null)
            {
                // The stored coroutine is stopped through the caster unit's controller, and only
                // when that unit is present.
                Unit2 unit = context.GetCasterUnit();
                if (unit != null)
                {
                    unit.GetController().StopCoroutine(coroutine);
                }
            }
        }
    }
}
