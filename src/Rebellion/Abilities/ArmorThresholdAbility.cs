/*
 * Compares the armor of each unit target that has an ArmorCmp against a configured absolute value,
 * a percentage, or both. Each result goes to the comparison branches inherited from CompareBranch.
 * Both thresholds start at -1, which switches their check off until the config supplies a value.
 * Initialize passes initialization on to every branch list that was loaded.
 */
using KVLib;
using Rebellion.Util;
using Utils;

namespace Rebellion.Abilities
{
    public class ArmorThresholdAbility : CompareBranch
    {
        int armor = -1;
        float percent = -1;
        public ArmorThresholdAbility(string name, KeyValue config, AbilityBase ability)
            : base(name, config, ability)
        {
            owner.TryGetInt(config["Armor"], ref armor);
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
                    var armorCmp = targetUnit.GetSceneComponent<ArmorCmp>();
                    // Units without an ArmorCmp are skipped rather than compared.
                    if (armorCmp)
                    {
                        var armorStats = armorCmp.Armor;
                        if (armor >= 0)
                        {
                            RunIntComparison(armorStats.ArmorValue, armor, targetUnit);
                        }

                        if (percent >= 0)
                        {
                            // A MaxArmor below 1 gives 0 and avoids dividing by zero. Otherwise
                            // the value is a 0-100 scale: ArmorValue 30 with MaxArmor 120 gives
                            // 30*100/120 = 25.
                            float currentPercent = (armorStats.MaxArmor < 1 ? 0 : (armorStats.ArmorValue * 100 / armorStats.MaxArmor));
                            RunFloatComparison(currentPercent, percent, targetUnit);
                        }
                    }
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }

        /// <summary>
        /// Initializes every action in every branch list that exists, whichever branch last ran.
        /// Lists left null because the config had no entry for them are skipped.
        /// </summary>
        public override void Initialize()
        {
            if (onGreater != null)
            {
                foreach (var action in onGreater)
                {
                    action.Initialize();
                }
            }
            if (onGreaterEqual != null)
            {
                foreach (var action in onGreaterEqual)
                {
                    action.Initialize();
                }
            }

            if (onEqual != null)
            {
                foreach (var action in onEqual)
                {
                    action.Initialize();
                }
            }
            if (onLesser != null)
            {
                foreach (var action in onLesser)
                {
                    action.Initialize();
                }
            }
            if (onLesserEqual != null)
            {
                foreach (var action in onLesserEqual)
                {
                    action.Initialize();
                }
            }
        }
    }
}
