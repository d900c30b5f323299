/*
 * Two callbacks that keep a melee-only modifier in step with each resolved target. Targets come
 * from the data's Target entry through TargetResolver into a pooled list. Melee units get the
 * modifier built by the ability's parameter reader, and non-melee units lose any copy applied by
 * this caster. The list is released back to the pool afterwards.
 */
using KVLib;
using Utils;

namespace Rebellion.Abilities
{
    public class WarriorAbility
    {
        /// <summary>
        /// 近战伤害加成
        /// </summary>
        public static void MeleeDamageBonus(KeyValue data, AbilityBase abilityBase, Unit2 hero)
        {
            var parser = abilityBase.GetParamReader();
            var result = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(result, data["Target"], parser, abilityBase, hero);
            foreach (var r in result)
            {
                // Because non-melee targets have the bonus removed, calling this again after a
                // unit's melee status changes brings the modifier back in line.
                if (r.TargetUnit.IsMelee)
                {
                    var mod = parser.CreateModifier(abilityBase.GetCasterUnit(), r.TargetUnit, "modifer_melee_damage_bonus");

                    r.TargetUnit.GetSceneComponent<UnitModifierCmp>().AddModifier(mod);
                } else {
                    r.TargetUnit.GetSceneComponent<UnitModifierCmp>().RemoveModifierByNameAndCaster("modifer_melee_damage_bonus", abilityBase.GetCasterUnit());
                }
            }
            ListPool<AbilityTarget>.Release(result);
        }

        /// <summary>
        /// 回血
        /// </summary>
        public static void MeleeStealLife(KeyValue data, AbilityBase abilityBase, Unit2 hero)
        {
            var parser = abilityBase.GetParamReader();
            var result = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(result, data["Target"], parser, abilityBase, hero);
            foreach (var r in result)
            {
                // Same add-or-remove flow as MeleeDamageBonus, using modifer_melee_steal_life.
                if (r.TargetUnit.IsMelee)
                {
                    var mod = parser.CreateModifier(abilityBase.GetCasterUnit(), r.TargetUnit, "modifer_melee_steal_life");

                    r.TargetUnit.GetSceneComponent<UnitModifierCmp>().AddModifier(mod);
                } else {
                    r.TargetUnit.GetSceneComponent<UnitModifierCmp>().RemoveModifierByNameAndCaster("modifer_melee_steal_life", abilityBase.GetCasterUnit());
                }
            }
            ListPool<AbilityTarget>.Release(result);
        }
    }

}
