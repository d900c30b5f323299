/*
 * Heals each resolved target that has a HealthCmp. The amount is either a constant or a percentage
 * of the unit's maximum health. HealthOp is parsed by TargetResolver and defaults to Const when
 * the key is absent.
 */
using KVLib;

using UnityEngine;

using Utils;

namespace Rebellion.Abilities
{
    public sealed class HealAbility : AbilityAction2
    {
        private HealthOp healthOp;
        /// <summary>
        /// In Const mode this is the heal in points; in MaxPercent mode it is a percentage.
        /// </summary>
        private int healAmount;
        
        public HealAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            healthOp = HealthOp.Const;
            
            ValueReader.ReadInt(data["HealAmount"],ref healAmount);

            var kv = data["HealthOp"];
            if (kv != null)
            {
                healthOp = TargetResolver.ParseHealthOperation(kv.Value);
            }
        }

        public override void Execute(Unit2 target = null)
        {
            var operatorHashSet = ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(operatorHashSet, targetData, owner, context, target);

            foreach (var op in operatorHashSet)
            {
                var healthCmp = op.TargetUnit.GetSceneComponent<HealthCmp>();
                if (healthCmp)
                {

                    // Any HealthOp other than the two handled below leaves this at 0.
                    int amount = 0;
                    if (healthOp == HealthOp.Const)
                    {
                        amount = healAmount;
                    }
                    else if (healthOp == HealthOp.MaxPercent)
                    {
                        var attribute = op.TargetUnit.FindComponent<Health2>();
                        // With HealAmount 25 and a maximum of 400, the heal is 25 / 100 × 400 =
                        // 100. The int cast truncates fractions.
                        amount = (int)(healAmount / 100f * attribute.Max);
                    }
                    
                    healthCmp.Heal(amount, true);
                }
            }
            
            ListPool<AbilityTarget>.Return(operatorHashSet);
        }
    }
}
