/*
 * Loads life-flask rows into a dictionary keyed by chapter and monster type, and returns the row
 * for a given key. The key uses the same formula as the ammo and coin tables, but its third part
 * is the MonsterType held in the field named Route.
 */
using UnityEngine;
using System.Collections.Generic;
using KVLib;


namespace Rebellion
{
    [System.Serializable]
    public class LifeFlaskDropInMapStruct
    {
        public int ChapterUpper;
        public int ChapterLower;
        public MonsterType Route;

        public float LifeFlask1;
        public float LifeFlask2;
        public float LifeFlask3;
        public float None;
    }

    public class LifeFlaskTable
    {
        private Dictionary<int, LifeFlaskDropInMapStruct> _confs = new Dictionary<int, LifeFlaskDropInMapStruct>();

        /// <summary>
        /// Replaces all rows; a repeated chapter and monster type makes Dictionary.Add throw.
        /// </summary>
        public void Load(LifeFlaskDropInMapStruct[] confs)
        {
            _confs.Clear();
            foreach (var conf in confs)
            {
                int key = MakeKey(conf.ChapterUpper, conf.ChapterLower, conf.Route);
                _confs.Add(key, conf);
            }
        }

        public static int MakeKey(Chapter ch, MonsterType mr)
        {
            return MakeKey(ch.Upper, ch.Lower, mr);
        }

        public static int MakeKey(int upper, int lower, MonsterType mr)
        {
            return upper * 1000000 + lower * 1000 + (int)mr;
        }

        /// <summary>
        /// Returns null when no row matches, because TryGetValue leaves conf at its default.
        /// </summary>
        public LifeFlaskDropInMapStruct Find(int chapterUpper, int chapterLower, MonsterType route)
        {
            var key = MakeKey(chapterUpper, chapterLower, route);
            _confs.TryGetValue(key, out var conf);
            return conf;
        }
    }
}
