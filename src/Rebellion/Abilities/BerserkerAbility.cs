/*
 * Static handlers for the berserker hero's abilities, each taking a config block, the running
 * ability and a unit. MainAbilityStart and MainAbilityAfter set and clear a class-wide flag and
 * notify every modifier on the caster. ToAddDHeroTime does nothing unless that flag is set, so it
 * only has an effect between those two calls. Other handlers gate a cast on the hero's armor, add
 * or remove a copied bounce ability on the hero, shorten a named ability's cooldown, and raise a
 * global ammo-cost flag.
 */
using DG.Tweening;
using KVLib;
using UnityEngine;
using UnityEngine.UI;
using Rebellion.Util;
using Rebellion.Item;
using Rebellion.UI.Processor;
using Rebellion.TD;
namespace Rebellion.Abilities
{
    public class BerserkerAbility
    {
        /// <summary>
        /// Static, so one value is shared by every caster; it is set by MainAbilityStart, cleared
        /// by MainAbilityAfter and read by ToAddDHeroTime.
        /// </summary>
        static bool isMainAbilityActive;
        const string RemainingShieldKey = "remaining_shield";
        public static void MainAbilityStart(KeyValue data, AbilityBase e, Unit2 t)
        {
            isMainAbilityActive = true;
            UnitController order = e.GetCasterUnit().GetController();
            // Every modifier receives the same pooled args instance, and it goes back to the pool
            // only after the loop has finished raising events.
            UnitEventArgs unitArgs = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(order.Data);
            order.Modifier.ForEach((Ability2 mod) =>
            {
                mod.RaiseEvent(ModifierTokens.MarkerGolf, unitArgs);
            });
            Utils.ObjectPool<UnitEventArgs>.Release(unitArgs);
        }
        public static void MainAbilityAfter(KeyValue data, AbilityBase e, Unit2 t)
        {
            isMainAbilityActive = false;
            UnitController order = e.GetCasterUnit().GetController();
            UnitEventArgs unitArgs = Utils.ObjectPool<UnitEventArgs>.Get().Initialize(order.Data);
            order.Modifier.ForEach((Ability2 mod) =>
            {
                mod.RaiseEvent(ModifierTokens.MarkerFoxtrot, unitArgs);
            });
            Utils.ObjectPool<UnitEventArgs>.Release(unitArgs);
        }
        /// <summary>
        /// The required armor defaults to 3 when the "armorNeed" special is absent, and the check
        /// compares it with the hero entity's armor: with a requirement of 3, armor 2 returns false
        /// and armor 3 returns true.
        /// </summary>
        public static bool CanCastDoubleHero(Ability3 ab){
            int armor = 3;
            ab.TryGetSpecialInt("armorNeed", ref armor);

            if(GameController.Instance.HeroEntity.FindComponent<ArmorStats>().ArmorValue < armor){
                return false;
            }
            return true;
        }
       /// <summary>
       /// The ability to extend is looked up on the ability's auxiliary unit, while
       /// DoubleHeroAddTime looks it up on the hero entity.
       /// </summary>
       public static void AddDoubleHeroTime(KeyValue data, AbilityBase e, Unit2 t){
            Unit2 wp = e.GetAuxUnit();
            ToAddDHeroTime(data, e, wp);
        }

        public static void DoubleHeroAddTime(KeyValue data, AbilityBase e, Unit2 t){
            Unit2 wp = GameController.Instance.HeroEntity;
            ToAddDHeroTime(data, e, wp);
        }

        /// <summary>
        /// Reads the Ability, EventName, ActionName, Value and Key entries from data, and returns
        /// quietly when the named ability, trigger or DoubleHeroAbility entry is missing. The
        /// parsed Value defaults to 0. It is written to the entry as a string and also added to the
        /// duration of the caster's "modifier_berserker_double_add_state": 5 s plus a Value of 2
        /// gives 7 s. The property is set even when that modifier is not found.
        /// </summary>
        public static void ToAddDHeroTime(KeyValue data, AbilityBase e, Unit2 t){
            if(!isMainAbilityActive){
                return;
            }

            string abilityName = data["Ability"].Value;
            string eventName = data["EventName"].Value;
            string actionName = data["ActionName"].Value;
            Ability3 ab = t.GetSceneComponent<AbilityCmp>().GetAbilityByName(abilityName);
            if(ab == null){
                return;
            }
            AbilityBinding evt = ab.GetTrigger(eventName);
            if(evt == null){
                return;
            }
            DoubleHeroAbility addTime = evt.FindEntry(actionName) as DoubleHeroAbility;
            if(addTime == null){
                return;
            }

            float eleValue = .0f;
            e.GetParamReader().TryGetFloat(data["Value"], ref eleValue);

            addTime.SetProperty(data["Key"].Value, eleValue.ToString());

            UnitModifierCmp mdfComp = ab.GetCaster().GetSceneComponent<UnitModifierCmp>();
            if(mdfComp != null){
                 Ability2 mdf = mdfComp.GetModifierByName("modifier_berserker_double_add_state");
                if(mdf == null){
                    return;
                }
                float addTimeSum = mdf.DurationSeconds + eleValue;
                mdf.DurationSeconds = addTimeSum;

            }
        }
        
        /// <summary>
        /// The copy is built from the "Hero/berserker_abilities" config and added only when the
        /// hero has no ability of that name yet, so repeated calls never stack copies.
        /// </summary>
        public static void DoubleHeroDamageAdd(KeyValue data, AbilityBase e, Unit2 t){
            if(GameController.Instance.HeroController == null){
                return;
            }

            UnitController ut = GameController.Instance.HeroController;
            string ability = "berserker_weapon_damage_bounce_copy";
            KeyValue cab = ConfigManager.Instance.GetAbility("Hero/berserker_abilities", ability);
            if(cab != null){
                AbilityCmp abCmp = ut.GetComponent<AbilityCmp>();
                if(abCmp.GetAbilityByName(ability) == null){
                    Ability3 ab = new Ability3(ability, cab, ut.Data, -1);
                    abCmp.AddAbility(ab);
                }
                
            }
        }

        /// <summary>
        /// Removes the copy by name, undoing DoubleHeroDamageAdd.
        /// </summary>
        public static void DoubleHeroDamageSub(KeyValue data, AbilityBase e, Unit2 t){

            if(GameController.Instance.HeroController == null){
                return;
            }

            UnitController ut = GameController.Instance.HeroController;
            string ability = "berserker_weapon_damage_bounce_copy";
            AbilityCmp abCmp = ut.GetComponent<AbilityCmp>();
            abCmp.RemoveAbility(ability);
        }

        /// <summary>
        /// Advances the cooldown of the ability named by the "ability_name" special by "reduce_cd",
        /// which defaults to 1.
        /// </summary>
        public static void KillReduceCD(KeyValue data, AbilityBase e, Unit2 t){
            UnitController ut = e.GetCasterUnit().GetController();
            Ability3 ab = e.GetParamReader();
            float reduce = 1f;
            ab.TryGetSpecialFloat("reduce_cd", ref reduce);
            string ability_name = "";
            ab.TryGetSpecialString("ability_name", ref ability_name);
            (ut.GetComponent<AbilityCmp>().GetAbilityByName(ability_name)).AdvanceCooldown(reduce);
        }

        /// <summary>
        /// Only sets the flag on GameController when a hero controller exists; nothing here clears
        /// it.
        /// </summary>
        public static void ReduceAmmoCost(KeyValue data, AbilityBase e, Unit2 t){
            if(GameController.Instance.HeroController == null){
                return;
            }

            GameController.Instance.doubleHeroReduceAmmoCost = true;
        }
    }
}
