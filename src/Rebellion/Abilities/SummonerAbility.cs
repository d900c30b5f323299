/*
 * AddSpawnPetAbility gives the target unit, not the caster, the spawn-pet ability from the creep
 * ability config. Any exception along the way is logged.
 */
using KVLib;
using Rebellion;
using Rebellion.Item;
using System;
using UnityEngine;

namespace Rebellion.Abilities
{
    public class SummonerAbility
    {
        public static void AddSpawnPetAbility(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            try
            {
                var abilities = ConfigManager.Instance.GetAbilities("Creep/creep_abilities");
                var abilityName = "summoner_spawn_pet_ability";
                var ability = abilities[abilityName];
                var targetUnit = target;
                var abilityCmp = targetUnit.GetSceneComponent<AbilityCmp>();
                // The ability is added only when the target has an AbilityCmp and no ability of
                // that name yet, so repeated calls don't add a second copy.
                if (abilityCmp != null && abilityCmp.GetAbilityByName(abilityName) == null)
                {
                    Ability3 petAbility = new Ability3(abilityName, ability, targetUnit, -1);
                    abilityCmp.AddAbility(petAbility);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString() + "," + ex.StackTrace);
            }
        }
    }
}
