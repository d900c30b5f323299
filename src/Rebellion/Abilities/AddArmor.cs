/*
 * Restores armor on each unit that the Target block resolves to, by a fixed amount read once at
 * construction.
 */
using System.Collections.Generic;
using UnityEngine;

using KVLib;
using Utils;

namespace Rebellion.Abilities
{
    public sealed class AddArmor : AbilityAction2
    {
        private int addAmount;

        // 构造
        public AddArmor(string type, KeyValue keyValue, AbilityBase ability)
            : base(type, keyValue, ability)
        {
            // The field starts at 0 and is filled from "AddAmount" through the owner's parameter
            // reader.
            owner.TryGetInt(keyValue["AddAmount"], ref addAmount);
        }

        public override void Execute(Unit2 unit = null)
        {
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, targetData, owner, context, unit);
            foreach (var target in list)
            {
                ArmorCmp armorCmp = target.TargetUnit.GetSceneComponent<ArmorCmp>();
                // Targets whose unit has no ArmorCmp are skipped rather than treated as an error.
                if (armorCmp)
                {
                    armorCmp.RestoreArmor(addAmount);
                }
            }
            ListPool<AbilityTarget>.Release(list);
        }
    }
}
