/*
 * Compares the health of each unit target that has a HealthCmp against an absolute value, a
 * percentage, or both, and passes each result to the inherited comparison branches. Either check
 * stays off while its threshold remains at the default of -1.
 */
using KVLib;
using Rebellion.Util;
using Utils;

namespace Rebellion.Abilities
{
    public class HealthThresholdAbility : CompareBranch
    {
        int health = -1;
        float percent = -1;
        public HealthThresholdAbility(string name, KeyValue config, AbilityBase ability)
            : base(name, config, ability)
        {
            owner.TryGetInt(config["Health"], ref health);
            owner.TryGetFloat(config["Percent"], ref percent);
        }

        public override void Execute(Unit2 unit = null)
        {
            var targets = ListPool<AbilityTarget>.Get();

            TargetResolver.ResolveTargets(targets, targetData, owner, context, unit);

            foreach (AbilityTarget target in targets)
            {
                if (target.Kind == AbilityTarget.TargetKind.Unit)
                {
                    var targetUnit = target.TargetUnit;
                    var healthCmp = targetUnit.GetSceneComponent<HealthCmp>();
                    if (healthCmp)
                    {
                        var healthData = healthCmp.UnitData;
                        if (health >= 0)
                        {
                            RunIntComparison(healthData.Current, health, targetUnit);
                        }

                        if (percent >= 0)
                        {
                            // A Max below 1 yields 0 instead of dividing by zero; otherwise
                            // Current 45 with Max 60 gives 45*100/60 = 75 on a 0-100 scale.
                            float currentPercent = (healthData.Max < 1 ? 0 : (healthData.Current * 100 / healthData.Max));
                            RunFloatComparison(currentPercent, percent, targetUnit);
                        }
                    }
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }
    }
}
