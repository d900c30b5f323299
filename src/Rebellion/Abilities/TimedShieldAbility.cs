/*
 * Shows a Shield2Cmp shield on each resolved target and disables it after Duration seconds through
 * a coroutine on that target's controller. Config sets Duration (default 1), ShowTime (default
 * 0.3) and whether the shield is always shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KVLib;
using UnityEngine;
using Rebellion;

namespace Rebellion.Abilities
{
    public class TimedShieldAbility : AbilityAction2
    {
        private bool alwaysShow;

        private Coroutine coroutine;

        private float duration = 1f;

        private float showTime = 0.3f;

        public TimedShieldAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetFloat(config["Duration"], ref duration);
            // The key is read as spelled, AllwaysShow, so the config must use that spelling. When
            // it is absent the flag stays false.
            owner.TryGetBool(config["AllwaysShow"], ref alwaysShow);
            owner.TryGetFloat(config["ShowTime"], ref showTime);
        }

        public override void Execute(Unit2 caster = null)
        {
            Unit2 unit = context.GetCasterUnit();
            List<AbilityTarget> targets = global::Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, caster);
            foreach (AbilityTarget target in targets)
            {
                Shield2Cmp shield = target.TargetUnit.GetSceneComponent<Shield2Cmp>();
                // Always-show is applied before EnableShield, and ShowTime is handed to
                // EnableShield unchanged.
                shield.AllwaysShow(alwaysShow);
                shield.EnableShield(showTime);
                // Each delegate captures its own shield. The field keeps only the coroutine of the
                // last target.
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
                // Stopping goes through the caster unit's controller and is skipped when there is
                // no caster unit.
                Unit2 unit = context.GetCasterUnit();
                if (unit != null)
                {
                    unit.GetController().StopCoroutine(coroutine);
                }
            }
        }
    }
}
