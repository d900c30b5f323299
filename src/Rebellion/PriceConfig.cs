/*
 * Prices items per chapter in two ways: formula prices that scale with the chapter's Upper value,
 * and table prices read from ItemPriceStruct rows loaded by Load. Formula prices multiply a tier
 * of 30, 45, 60, 90 or 120 by the factor 1 + 0.25 * (Upper - 1), and some add a random jitter.
 * Table lookups return 0, or null, when the chapter has no row.
 */
using UnityEngine;
using System.Collections.Generic;
using KVLib;


namespace Rebellion
{
    [System.Serializable]
    public class ItemPriceStruct
    {
        public int ChapterUpper;
        public int ChapterLower;
        public int Base;
        public int Green;
        public int Blue;
        public int Purple;
        public int LevelN;
        public int LevelNPlus;
    }
    
    public class ItemPriceTable 
    {
        // 键的设计：chapterUpper * 10000 + chapterLower
        private Dictionary<int, ItemPriceStruct> _confs = new Dictionary<int, ItemPriceStruct>();
        
        /// <summary>
        /// Replaces all rows; two rows for the same chapter make Dictionary.Add throw.
        /// </summary>
        public void Load(ItemPriceStruct[] confs)
        {
            _confs.Clear();
            foreach (var conf in confs)
            {
                _confs.Add(MakeKey(conf.ChapterUpper, conf.ChapterLower), conf);
            }
        }

        public int GetPriceByQuality(Chapter chapter, ItemQuality quality,int itemLevel)
        {
            switch (quality)
            {
                case ItemQuality.green:
                    // Chapter 3 green: (int)(1.5 * 30) = 45, plus a jitter of -5 to 5 because the
                    // int upper bound is exclusive, giving 40 to 50. Purple and golden widen the
                    // jitter by 2 on each side.
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 30) + UnityEngine.Random.Range(-(3+chapter.Upper - 1), 4+chapter.Upper - 1);
                case ItemQuality.blue:
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 60) + UnityEngine.Random.Range(-(3 + chapter.Upper - 1), 4+chapter.Upper - 1);
                case ItemQuality.purple:
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 90) + UnityEngine.Random.Range(-(5 + chapter.Upper - 1), 6+chapter.Upper - 1);
                case ItemQuality.golden:
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 120)+UnityEngine.Random.Range(-(5 + chapter.Upper - 1), 6+chapter.Upper - 1);
                // Any other quality, white included, returns 0.
                default:
                    return 0;
            }
        }
        public int GetFlatPrice(int basePrice)
        {
            return 10;
        }
        /// <summary>
        /// No jitter. State 1 or 2 picks the 30 or 60 tier, so chapter 2 with state 2 gives
        /// (int)(1.25 * 60) = 75; other states give 0.
        /// </summary>
        public int GetBasicPrice(Chapter chapter, int state)
        {
            switch(state)
            {
                case 1:
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 30);
                case 2:
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 60);
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Uses the same tiers as GetBasicPrice, but indexed from 0.
        /// </summary>
        public int GetIndexedPrice(Chapter chapter,int state)
        {
            switch (state)
            {
                case 0:
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 30);
                case 1:
                    return (int)((1 + 0.25f * (chapter.Upper - 1)) * 60);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// White reaches the default branch of GetPriceByQuality, so this returns 0.
        /// </summary>
        public int GetWhitePrice(Chapter chapter)
        {
            return GetPriceByQuality(chapter, ItemQuality.white,chapter.Upper);
        }
        public int GetSellPrice(Chapter chapter)
        {
            if (_confs.TryGetValue(MakeKey(chapter), out var conf))
            {
                // Float multiply, then truncate: Base 15 gives 22.
                return (int)(conf.Base * 1.5f);
            }
            return 0;
        }
        public int GetBuyPrice(Chapter chapter)
        {
            if (_confs.TryGetValue(MakeKey(chapter), out var conf))
            {
                return conf.Base * 2;
            }
            return 0;
        }
        public int GetBasePrice(Chapter chapter)
        {
            if (_confs.TryGetValue(MakeKey(chapter), out var conf))
            {
                return conf.Base;
            }
            return 0;
        }

        public int GetRandomBluePrice(Chapter chapter)
        {
            return (int)((1 + 0.25f * (chapter.Upper - 1)) * 60)+UnityEngine.Random.Range(-(3 + chapter.Upper - 1), 4 + chapter.Upper - 1);
        }
        public ItemPriceStruct FindItemPrice(Chapter chapter)
        {
            ItemPriceStruct conf = null;
            _confs.TryGetValue(MakeKey(chapter), out conf);
            return conf;
        }
        /// <summary>
        /// The quality argument does not change the result; this always uses the 45 tier with the
        /// same jitter as green and blue.
        /// </summary>
        public int GetRandomQualityPrice(Chapter chapter , ItemQuality quality)
        {
            return (int)((1 + 0.25f * (chapter.Upper - 1)) * 45) + UnityEngine.Random.Range(-(3 + chapter.Upper - 1), 4 + chapter.Upper - 1);
        }

        public static int MakeKey(Chapter chapter)
        {
            return MakeKey(chapter.Upper, chapter.Lower);
        }
        /// <summary>
        /// Chapter 3-2 gives 30002; keys stay distinct while lower is in 0..9999.
        /// </summary>
        public static int MakeKey(int upper, int lower)
        {
            return upper * 10000 + lower;
        }
    }
}
