/*
 * Static target selectors that all share one signature. Each appends AbilityTarget entries to the
 * given list, taken either from the target unit or from the ability event's auxiliary unit, and
 * adds nothing when its check fails.
 */
using System;
using System.Collections.Generic;
using Rebellion;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
    public class SelectTargets
    {
        /// <summary>
        /// Adds every unit listed by the target's SummonCmp, and returns with nothing added when
        /// the target has no such component.
        /// </summary>
        public static void GetSummonedUnits(List<AbilityTarget> targets, KVLib.KeyValue data, Ability3 ability, AbilityBase e, Unit2 target)
        {
            SummonCmp component = target.GetSceneComponent<SummonCmp>();
            if (!(bool)component)
            {
                return;
            }
            foreach (var s in component.SummonedUnits)
            {
                targets.Add(new AbilityTarget(s));
            }
        }

        public static void ChooseBullet(List<AbilityTarget> targets, KVLib.KeyValue data, Ability3 ability, AbilityBase e, Unit2 target)
        {
            var Target = e.GetAuxUnit();
            if (Target != null && Target.Kind == UnitKind2.Bullet)
            {
                targets.Add(new AbilityTarget(Target));
            }
        }

        public static void ChooseMonster(List<AbilityTarget> targets, KVLib.KeyValue data, Ability3 ability, AbilityBase e, Unit2 target)
        {
            var Target = e.GetAuxUnit();
            if (Target != null && Target.Kind == UnitKind2.Creep)
            {
                targets.Add(new AbilityTarget(Target));
            }
        }

        /// <summary>
        /// Reads the Types and Flags children of the key-value data and ignores any other key; an
        /// absent key leaves its value as None. The auxiliary unit is added only when it is any of
        /// the parsed kinds and has any of the parsed attack styles.
        /// </summary>
        public static void FilterTargetType(List<AbilityTarget> targets, KVLib.KeyValue data, Ability3 ability, AbilityBase e, Unit2 target)
        {
            var Target = e.GetAuxUnit();
            var type = UnitKind2.None;
            var flags = TargetFlag.None;
            foreach (var keyValue in data.Children)
            {
                switch (keyValue.Key)
                {
                    case "Types":
                        type = TargetResolver.ParseTypes(keyValue.Value);
                        break;
                    case "Flags":
                        flags = TargetResolver.ParseFlags(keyValue.Value);
                        break;
                }
            }
            if (Target != null && Target.IsAnyKindOf(type) && Target.HasAnyAttackStyle(flags))
            {
                targets.Add(new AbilityTarget(Target));
            }
        }
    }
}
