/*
 * Adds a fixed gold Amount, read from config, to every resolved target whose unit has a GoldCmp.
 * Targets are gathered into a pooled list that is returned after the loop.
 */
using System;

using KVLib;

using UnityEngine;
using Random = UnityEngine.Random;

namespace Rebellion.Abilities
{
    public sealed class GiveGoldAbility : AbilityAction2
    {
        private int amount;

        public GiveGoldAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            ValueReader.ReadInt(data["Amount"],ref amount);
        }

        public override void Execute(Unit2 target = null)
        {
            var operatorHashSet = Utils.ListPool<AbilityTarget>.Rent();
            TargetResolver.ResolveTargets(operatorHashSet,targetData, owner, context, target);
            
     
            foreach (var op in operatorHashSet)
            {
                // Unlike CoinBonusAbility, no target-kind check happens here; each entry's
                // TargetUnit is used directly.
                var goldCmp = op.TargetUnit.GetSceneComponent<GoldCmp>();
                // Unity's implicit bool conversion is false for a missing or destroyed component,
                // so those targets are skipped.
                if (goldCmp)
                {
                    goldCmp.GetGold(amount);
                }
            }
            
            Utils.ListPool<AbilityTarget>.Return(operatorHashSet);
        }
    }
}
