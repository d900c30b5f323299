/*
 * Holds map-selection tables that are loaded together in one call. These are item-pair rows
 * grouped by chapter and monster type, weapon-quality chances grouped by chapter, a list of
 * life-potion limit ints, and three id/chance lists. Load must run before any lookup. Find methods
 * return null for a missing key. The getters return the live internal lists, so a caller that
 * edits them edits the config, and a later Load refills those same list objects.
 */
using UnityEngine;
using System.Collections.Generic;
using KVLib;


namespace Rebellion
{
    [System.Serializable]
    public class MapSelectItemPairStruct
    {
        public int ChapterUpper;
        public int ChapterLower;
        public Item.ItemKind Item1Type;
        public Item.ItemKind Item2Type;
        public MonsterType MonsterType;
        public float Chance;
    }

    [System.Serializable]
    public class Id_Chance
    {
        public int Id;
        public float Chance;
    }

    [System.Serializable]
    public class MapSelectWeaponProbStruct
    {
        public int Chapter;
        public ItemQuality Quality;
        public float Chance;
    }

    public class MapSelectConfig
    {
        /// <summary>
        /// Each key maps to a list, so several rows may share a chapter and monster type, unlike
        /// the one-row-per-key tables.
        /// </summary>
        private Dictionary<int, List<MapSelectItemPairStruct>> _confsCoin = new Dictionary<int, List<MapSelectItemPairStruct>>();
        private readonly List<Id_Chance> _confsItem1 = new List<Id_Chance>();
        private readonly List<Id_Chance> _confsItem2 = new List<Id_Chance>();
        private readonly List<Id_Chance> _confsItem3 = new List<Id_Chance>();
        private readonly Dictionary<int, List<MapSelectWeaponProbStruct>> _confsWeaponProbs = new Dictionary<int, List<MapSelectWeaponProbStruct>>();
        private readonly List<int> _lifePotionLimits = new List<int>();


        public void Load(MapSelectItemPairStruct[] coinConfs, MapSelectWeaponProbStruct[] weaponProbs,int[] lifePotionLimits, Id_Chance[] item1s, Id_Chance[] item2s, Id_Chance[] item3s)
        {
            // Rows are appended in input order, and a new list is created the first time a key
            // appears.
            _confsCoin.Clear();
            foreach (var conf in coinConfs)
            {
                var key = MakeKey(conf.ChapterUpper, conf.ChapterLower, conf.MonsterType);
                if (!_confsCoin.TryGetValue(key, out var list))
                {
                    list = new List<MapSelectItemPairStruct>();
                    _confsCoin.Add(key, list);
                }
                list.Add(conf);
            }
            _confsWeaponProbs.Clear();
            foreach (var wp in weaponProbs)
            {
                // With lower 0, the key is chapter * 1000000 plus the Normal value, and
                // FindWeaponProbs rebuilds exactly this key.
                var key = MakeKey(wp.Chapter, 0,MonsterType.Normal);//关键，武器概率不会在同一章的怪物加持下不同
                if (!_confsWeaponProbs.TryGetValue(key, out var list))
                {
                    list = new List<MapSelectWeaponProbStruct>();
                    _confsWeaponProbs.Add(key, list);
                }
                list.Add(wp);
            }

            // AddRange copies the elements, so later changes to the passed arrays do not reach
            // these lists, though the Id_Chance objects themselves are shared.
            _lifePotionLimits.Clear();
            _lifePotionLimits.AddRange(lifePotionLimits);

            _confsItem1.Clear();
            _confsItem1.AddRange(item1s);
            _confsItem2.Clear();
            _confsItem2.AddRange(item2s);
            _confsItem3.Clear();
            _confsItem3.AddRange(item3s);
        }
        /// <summary>
        /// Upper 1, lower 2 and monster value 0 give 1002000; the parts stay distinct while lower
        /// and the monster value are in 0..999.
        /// </summary>
        public static int MakeKey(int upper, int lower, MonsterType monster)
        {
            return upper * 1000000 + lower * 1000 + (int)monster;
        }

        /// <summary>
        /// Returns the stored list itself or null. A later Load builds new lists, so a list held
        /// from before keeps its old rows.
        /// </summary>
        public List<MapSelectItemPairStruct> FindItemPairs(int chapterUpper, int chapterLower, MonsterType monster)
        {
            var key = MakeKey(chapterUpper, chapterLower, monster);
            if (_confsCoin.TryGetValue(key, out var lists))
            {
                return lists;
            }
            else
            {
                return null;
            }
        }
        public List<Id_Chance> GetSecondIdChances()
        {
            return _confsItem2;
        }
        public List<Id_Chance> GetThirdIdChances()
        {
            return _confsItem3;
        }
        public List<Id_Chance> GetFirstIdChances()
        {
            return _confsItem1;
        }
        public List<MapSelectWeaponProbStruct> FindWeaponProbs(int chapter)
        {
            if (_confsWeaponProbs.TryGetValue(MakeKey(chapter, 0, MonsterType.Normal), out var conf))
            {
                return conf;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the life-potion limits passed to Load as lifePotionLimits.
        /// </summary>
        public List<int> GetIdList()
        {
            return _lifePotionLimits;
        }
    }
}
