/*
 * Grants gold to each resolved unit target that has a GoldCmp. The amount is either a flat Coin
 * value or a fraction of the unit's current gold. The Op key picks the mode at construction.
 * Targets are resolved into a pooled list that is returned once every target is handled.
 */
using KVLib;

using UnityEngine;

using Utils;

namespace Rebellion.Abilities
{
    public class CoinBonusAbility : AbilityAction2
    {
        private float coin;

        /// <summary>
        /// Only the two strings matched below change this. A missing or unmatched Op leaves the
        /// enum's default, and the switch in Execute then handles only Bonus and BonusPercent.
        /// </summary>
        private AbilityOperation operation;
        
        public CoinBonusAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            var kv = data["Op"];
            if (kv != null)
            {
                switch (kv.Value)
                {
                    case "BONUS":
                        operation = AbilityOperation.Bonus;
                        break;
                    // The key is matched as written, including its underscore placement, so config
                    // files must use exactly this spelling.
                    case "BONUSP_ERCENT":
                        operation = AbilityOperation.BonusPercent;
                        break;
                }
            }

            ValueReader.ReadFloat(data["Coin"],ref coin);
        }

        public override void Execute(Unit2 target = null)
        {
            var operatorHashSet = ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(operatorHashSet, targetData, owner, context, target);

            foreach (var op in operatorHashSet)
            {
                // Targets of any other kind, such as points, are skipped.
                if (op.Kind == AbilityTarget.TargetKind.Unit)
                {
                    var goldCmp = op.TargetUnit.GetSceneComponent<GoldCmp>();
                    if (goldCmp)
                    {
                        switch (operation)
                        {
                            case AbilityOperation.Bonus:
                                goldCmp.GetGold((int)coin);
                                break;
                            case AbilityOperation.BonusPercent:
                                var currentCoin = goldCmp.CurrentGold();
                                // Coin acts as a plain multiplier here, not a percentage. With 200
                                // gold and Coin 0.5 the unit gains 100, and the int cast truncates
                                // any fraction.
                                goldCmp.GetGold((int)(currentCoin * coin));
                                break;
                        }
                        
                    }
                }
            }
            
            ListPool<AbilityTarget>.Return(operatorHashSet);
        }
    }
}
