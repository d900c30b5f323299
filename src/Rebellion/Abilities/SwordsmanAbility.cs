/*
 * Static ability callbacks that take the ability's KeyValue data, the running AbilityBase and a
 * target. MainAbilityStart and MainAbilityAfter notify every modifier on the caster through one
 * pooled UnitEventArgs. The shield works across calls: SetShield stores the shield in the caster's
 * context under REMAINING_SHIELD_KEY and sets temporary armor. AddDamageHook subscribes
 * DamageHook, which then uses up that stored value hit by hit. StopDash works on the hero entity,
 * and ReduceCD advances another ability's cooldown.
 */
using KVLib;
using Rebellion.Item;
using Rebellion.Util;
using Rebellion.MessageCenter;
using Utils;
using DG.Tweening;

namespace Rebellion.Abilities
{
    public class SwordsmanAbility
    {
        const string REMAINING_SHIELD_KEY = "remaining_shield";

        public static void MainAbilityStart(KeyValue data, AbilityBase e, Unit2 t)
        {
            UnitController mySelf= e.GetCasterUnit().GetController();
            // One args object is shared by every modifier in the loop and goes back to the pool
            // right after. A modifier must not keep it past RaiseEvent.
            UnitEventArgs args = ObjectPool<UnitEventArgs>.Get().Initialize(mySelf.Data);
            mySelf.Modifier.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerGolf, args));
            ObjectPool<UnitEventArgs>.Release(args);
        }
        public static void MainAbilityAfter(KeyValue data, AbilityBase e, Unit2 t)
        {
            UnitController mySelf = e.GetCasterUnit().GetController();
            UnitEventArgs args = ObjectPool<UnitEventArgs>.Get().Initialize(mySelf.Data);
            mySelf.Modifier.ForEach(modifier => modifier.RaiseEvent(ModifierTokens.MarkerFoxtrot, args));
            ObjectPool<UnitEventArgs>.Release(args);

        }

        /// <summary>
        /// 添加护盾
        /// </summary>
        public static void SetShield(KeyValue data, AbilityBase e, UnitController target)
        {
            // The shield and armor values default to 0 before the parameter reads.
            int shield = 0;
            e.GetParamReader().TryGetSpecialInt("shield", ref shield);
            // This context value is what DamageHook later reads and decrements.
            e.GetCasterUnit().GetController().SetContext(REMAINING_SHIELD_KEY, shield);
            int armorTempVal = 0;
            e.GetParamReader().TryGetSpecialInt("armorTempVal", ref armorTempVal);
            var headInfo = e.GetCasterUnit().FindComponent<ArmorTempStats>();
            if (headInfo != null)
            {
                headInfo.TempArmorValue = armorTempVal;
            }
        }

        /// <summary>
        /// 结束护盾
        /// </summary>
        public static void SetShieldEnd(KeyValue data, AbilityBase e, UnitController target)
        {
            int armorTempVal = 0;
            // Reads armorTempVal2, a separate parameter from SetShield's armorTempVal, so the
            // armor value after the shield is set on its own.
            e.GetParamReader().TryGetSpecialInt("armorTempVal2", ref armorTempVal);
            var headInfo = e.GetCasterUnit().FindComponent<ArmorTempStats>();
            if (headInfo != null)
            {
                headInfo.TempArmorValue = armorTempVal;
            }
        }

        /// <summary>
        /// 添加伤害处理
        /// </summary>
        public static void AddDamageHook(KeyValue data, AbilityBase e, UnitController target)
        {
            // Each call adds one more subscription. DamageHook removes one subscription once a hit
            // spends the rest of the shield.
            e.GetCasterUnit().GetSceneComponent<HurtHealthCmp>().IncomingDamageHook += DamageHook;
        }

        /// <summary>
        /// Example: shield 50 and a 30 hit gives 50 &gt; 30, so the hit is fully absorbed and 20 is
        /// stored. A second 30 hit gives 20 &lt;= 30, so 10 passes through, the absorb modifier is
        /// removed and the hook unsubscribes. With shield at 0 or below, full damage passes and the
        /// modifier is removed, but the hook stays subscribed.
        /// </summary>
        public static float DamageHook(Unit2 attacker, Unit2 target, DamageInfo damage)
        {

            UnitController controller = target.GetController();
            // The unboxing cast needs an int stored under this key, as SetShield does, before any
            // damage arrives.
            int remainingShield = (int) controller.GetContext(REMAINING_SHIELD_KEY);
            if (remainingShield <= 0)
            {
                // The modifier is matched with target as its caster, which is the shielded unit
                // itself.
                controller.GetComponent<UnitModifierCmp>().RemoveModifierByNameAndCaster("modifier_absorb_damage", target);
                return damage.Total;
            }

            float remainDamage = damage.Total;
            if (remainingShield <= damage.Total)
            {
                UnitModifierCmp attrib = controller.GetComponent<UnitModifierCmp>();

                remainDamage = damage.Total - remainingShield;
                attrib.RemoveModifierByNameAndCaster("modifier_absorb_damage", target);
                // The shield is spent, so the hook detaches; while some remains it stays.
                controller.GetComponent<HurtHealthCmp>().IncomingDamageHook -= DamageHook;
            }
            else
            {
                remainDamage = 0;
                // Damage is truncated to int here. A 10.7 hit on a 50 shield leaves 40.
                int newShield = remainingShield - (int) damage.Total;
                controller.SetContext(REMAINING_SHIELD_KEY, newShield);
            }

            return remainDamage;
        }

        /// <summary>
        /// Acts on GameController.Instance.HeroEntity, not on an ability caster. It stops auto-move
        /// and sends Idle without animation. It then stops every effect child named "ability/wudi"
        /// under the model's effect container and removes modifier_swordsman_raid if present.
        /// </summary>
        public static void StopDash()
        {
            Unit2 cactus = GameController.Instance.HeroEntity;
            StateMachineCmp stateMachine = cactus.GetSceneComponent<StateMachineCmp>();
            stateMachine.StopAutoMove();
            stateMachine.HandleEvent(StateEvent2.Idle, new PlayAnimData { PlayAnim = false });
            stateMachine.HandleEvent(StateEvent2.Idle, new PlayAnimData { PlayAnim = false });

            ModelCmp model = cactus.GetSceneComponent<ModelCmp>();
            if (model)
            {
                for (int i = 0; i < model.EffectContainer.transform.childCount; i++)
                {
                    var child = model.EffectContainer.transform.GetChild(i).gameObject;
                    if (child.name == "ability/wudi")
                    {
                        child.GetComponent<BaseEffect>().Stop();
                    }
                }
            }

            UnitModifierCmp modifyComp = cactus.GetSceneComponent<UnitModifierCmp>();
            Ability2 modifer = modifyComp.GetModifierByName("modifier_swordsman_raid");
            if (modifer != null)
            {
                modifyComp.RemoveModifier(modifer);
            }
        }

        /// <summary>
        /// percent starts at 1 and abilityName at an empty string before the reads from the data's
        /// ReduceCD and AbilityName entries. The percent is passed to AdvanceCooldown as read.
        /// </summary>
        public static void ReduceCD(KeyValue data, AbilityBase e, Unit2 t)
        {
            UnitController controller = e.GetCasterUnit().GetController();
            Ability3 parser = e.GetParamReader();
            float percent = 1;
            parser.TryGetFloat(data["ReduceCD"], ref percent);

            string abilityName = "";
            parser.TryGetString(data["AbilityName"], ref abilityName);
            controller.GetComponent<AbilityCmp>().GetAbilityByName(abilityName).AdvanceCooldown(percent);
        }
    }
}
