/*
 * Gives a one-time random reward when picked up; m_Used blocks every later pickup. The roll drops
 * a mix of weapons and abilities from this table's position. Weapons come from the chest
 * configuration of the current chapter and region with a random weapon of the opened chest's
 * quality. Abilities are drawn from the random ability pool weighted by type, with summon 4, crit
 * 4 and basic 2 set in Awake. SetSpecifiedAbilityTypes replaces those types and weights, and an
 * empty type list makes the draw unweighted.
 */
using KVLib;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 祭祀用桌子
    /// </summary>
    [RequireComponent(typeof(Pickable))]
    public class SacrificedTable : MonoBehaviour
    {
        bool m_Used = false;

        /// <summary>
        /// Parallel lists: entry i of m_Probabilities is the weight of type i, so the weight list
        /// needs at least as many entries as the type list.
        /// </summary>
        List<string> m_AbilityTypes = new List<string>();
        List<float> m_Probabilities = new List<float>();

        // Use this for initialization
        void Awake()
        {
            this.GetComponent<Pickable>().PickedUpEvent += this.OnPickedUp;

            var probabilityTypes = new List<string>();
            probabilityTypes.Add("summon");
            probabilityTypes.Add("crit");
            probabilityTypes.Add("basic");

            var probability = new List<float>();
            probability.Add(4f);
            probability.Add(4f);
            probability.Add(2f);

            SetSpecifiedAbilityTypes(probabilityTypes, probability);
        }


        public void SetSpecifiedAbilityTypes(List<string> types, List<float> probability)
        {
            this.m_AbilityTypes.Clear();
            this.m_AbilityTypes.AddRange(types);

            this.m_Probabilities.Clear();
            this.m_Probabilities.AddRange(probability);
        }


        void OnPickedUp(UnitController picker)
        {
            if(m_Used)
            {
                return;
            }

            int itemCount = 0;
            int itemEnhanceCount = 0;

            // Integer Random.Range excludes the upper bound, so 0, 1 and 2 are equally likely: 0
            // gives one weapon and one ability, 1 gives two abilities, 2 gives one weapon and two
            // abilities.
            var randomValue = UnityEngine.Random.Range(0, 3);
            switch(randomValue)
            {
                case 0:
                    itemCount = 1;
                    itemEnhanceCount = 1;
                    break;
                case 1:
                    itemCount = 0;
                    itemEnhanceCount = 2;
                    break;
                default:
                    itemCount = 1;
                    itemEnhanceCount = 2;
                    break;
            }

            for (int i = 0; i < itemCount; i++)
            {
                this.DropRandomWeapon();
            }
           
            this.DropAbilities(itemEnhanceCount);

            m_Used = true;
        }


        void DropRandomWeapon()
        {
            
			var mapSystem = MapSystem.Instance2;
            var DropItemManager = mapSystem.DropItemManager;

            var mapDef = new MapDef();
            mapDef.mapId = new[] { mapSystem.ChapterIndex, mapSystem.RegionIndex };

            var chestConfig = ConfigManager.Instance.GetChest(mapDef);
            // The opened chest supplies the quality used to pick the weapon id and the count
            // passed to the drop.
            var chestData = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, chestConfig);

			var itemId = Singleton<NpcChoicePool>.Instance.GetRandomWeaponId((int)chestConfig.ChestType, chestData.Quality);

            // Integer Range gives whole offsets from -3 to 2 on x and y; the weapon drops from the
            // table toward this offset.
            var pos = new Vector3(UnityEngine.Random.Range(-3, 3), UnityEngine.Random.Range(-3, 3), -30);

            // Slot count depends on the chapter and on whether the current unit has the
            // better-chest flag.
            var slotCount = ConfigManager.Instance.CalcWeaponSlotCount(mapSystem.ChapterIndex, MapSystem.Instance2.CurrentUnit.HasBetterChest);

            DropItemManager.DropWeapon(itemId, chestData.Count, slotCount, this.transform.position, pos);
        }


        /// <summary>
        /// 产生附加技能
        /// </summary>
        void DropAbilities(int itemCount)
        {
            List<KeyValue> attachEnhancers;
            if(this.m_AbilityTypes.Count > 0)
            {
                // Pairs each type with its weight for the weighted draw.
                var newProbability = new List<KeyValuePair<string, float>>();
                for(int i = 0; i < this.m_AbilityTypes.Count; i++)
                {
                    newProbability.Add(
                        new KeyValuePair<string, float>(
                            this.m_AbilityTypes[i],
                            this.m_Probabilities[i])
                        );
                }

                global::Utils.RandomHelper.WeightedIndex(this.m_Probabilities.ToArray());
                attachEnhancers = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(itemCount, newProbability.ToArray());
            }
            else
            {
                attachEnhancers = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(itemCount);
            }

            if(null != attachEnhancers)
            {
                
				var DropItemManager = MapSystem.Instance2.DropItemManager;
                foreach(var item in attachEnhancers)
                {
                    // Each ability gets its own whole-number offset from -3 to 2 on x and y, so
                    // several drops scatter around the table.
                    var pos = new Vector3(UnityEngine.Random.Range(-3, 3), UnityEngine.Random.Range(-3, 3), -15);

                    var tableId = ConfigManager.Instance.GetRandomItemAbilityId(item.Key);
                    DropItemManager.DropAbility(this.transform.position, tableId, pos, false);
                }
            }
        }
    }
}
