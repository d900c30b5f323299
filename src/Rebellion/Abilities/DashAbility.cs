/*
 * Dashes the caster toward each resolved target over a fixed Duration and runs the OnDashEnd
 * actions when each dash ends. Speed is recomputed per target from the current distance, so near
 * and far targets take the same time.
 */
using System.Collections.Generic;
using KVLib;
using UnityEngine;
using Rebellion;

namespace Rebellion.Abilities
{
    public sealed class DashAbility : AbilityAction2
    {
        private float duration;

        private List<AbilityAction2> onDashEndActions;

        public DashAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetFloat(config["Duration"], ref duration);
            KeyValue keyValue = config["OnDashEnd"];
            if (keyValue != null)
            {
                onDashEndActions = new List<AbilityAction2>();
                // Left null when OnDashEnd is absent; Execute and Initialize both test for that.
                TargetResolver.LoadComponents(keyValue, onDashEndActions, context);
            }
        }

        public override void Execute(Unit2 caster = null)
        {
            Unit2 casterUnit = context.GetCasterUnit();
            MovementCmp movement = casterUnit.GetSceneComponent<MovementCmp>();
            // Without a movement component the method returns before resolving any targets.
            if (!movement)
            {
                return;
            }
            List<AbilityTarget> targets = global::Utils.ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, caster);
            foreach (AbilityTarget target in targets)
            {
                // Positions convert to Vector2, dropping z. A target 6 units away with Duration
                // 0.5 gives 12 units per second for 0.5 seconds.
                float distance = Vector2.Distance(target.TargetUnit.GetController().transform.position, movement.transform.position);
                movement.Dash(distance / duration, duration, delegate
                {
                    if (onDashEndActions != null)
                    {
                        foreach (AbilityAction2 action in onDashEndActions)
                        {
                            action.Execute(caster);
                        }
                    }
                });
            }
            global::Utils.ListPool<AbilityTarget>.Release(targets);
        }

        public override void Initialize()
        {
            if (onDashEndActions != null)
            {
                foreach (AbilityAction2 action in onDashEndActions)
                {
                    action.Initialize();
                }
            }
        }
    }
}
