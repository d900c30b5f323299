/*
 * Stores ammo rows per chapter and route, rolls an ammo amount from them, and splits a total
 * across a random number of monsters. Load fills a dictionary keyed by MakeKey, and RollAmmo
 * rebuilds the same key to find a row, so Load must run before any roll. SplitRandomly is static
 * and never reads the table.
 */
using UnityEngine;
using System.Collections.Generic;
using KVLib;


namespace Rebellion
{
    [System.Serializable]
    public class AmmoObtainInGameStruct
    {
        public int ChapterUpper;
        public int ChapterLower;
        public RouteType Route;

        public int BaseAmmo;
        public int RandomAmmoMax;
    }

    public class AmmoTable
    {
        /// <summary>
        /// Clears old rows first, so each call replaces the table; Dictionary.Add throws
        /// ArgumentException when two rows share a chapter and route.
        /// </summary>
        public void Load(AmmoObtainInGameStruct[] confs)
        {
            _confsAmmo.Clear();
            foreach (var conf in confs)
            {
                int key = MakeKey(conf.ChapterUpper, conf.ChapterLower, conf.Route);
                _confsAmmo.Add(key, conf);
            }
        }
        
        public static int MakeKey(Chapter ch, RouteType mr)
        {
            return MakeKey(ch.Upper, ch.Lower,mr);
        }

        /// <summary>
        /// Packs three values into one int: upper 2, lower 3 and route value 1 give 2003001. Keys
        /// stay distinct only while lower and the route value are in 0..999.
        /// </summary>
        public static int MakeKey(int upper, int lower, RouteType mr)
        {
            return upper * 1000000 + lower * 1000 + (int)mr;
        }
        /// <summary>
        /// Returns -1 when no row matches. The int Random.Range upper bound is exclusive, so
        /// BaseAmmo 10 with RandomAmmoMax 3 yields 7 to 13 inclusive.
        /// </summary>
        public int RollAmmo(int chapterUpper, int chapterLower, RouteType route)
        {
            var key = MakeKey(chapterUpper, chapterLower, route);
            if (_confsAmmo.TryGetValue(key, out var conf))
            {
                return conf.BaseAmmo + Random.Range(-conf.RandomAmmoMax, conf.RandomAmmoMax + 1);
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Calculates how many Ammos should be dropped by each monster.
        /// </summary>
        public static int[] SplitRandomly(int totalAmmos, int maxMonsterCount)
        {
            // With m = min(totalAmmos, maxMonsterCount), the count is drawn from max(min(m, 1), m
            // / 3) to m inclusive, so it never exceeds the total. For example, 30 ammo and 20
            // monsters gives 6 to 20, and 0 ammo gives an empty array.
            int monsterCount = Random.Range(Mathf.Max(Mathf.Min(totalAmmos, maxMonsterCount, 1), Mathf.Min(totalAmmos, maxMonsterCount) / 3), Mathf.Min(totalAmmos, maxMonsterCount) + 1);
            int[] Ammos = new int[monsterCount];
            for (int i = 0; i < monsterCount; i++)
            {
                Ammos[i] = 1;
            }

            int remain = totalAmmos - monsterCount;
            if (remain > 0)
            {
                int maxForOne = totalAmmos / 2 - 1;
                int maxInAver = totalAmmos / monsterCount - 1;
                // When either cap is below 1, the remainder is dealt one at a time, round-robin.
                // For example, 5 ammo over 3 monsters gives remain 2, maxForOne 1 and maxInAver 0,
                // so the shares become 2, 2, 1.
                if (maxInAver < 1 || maxForOne < 1)
                {
                    while (remain > 0)
                    {
                        for (int i = 0; i < monsterCount && remain > 0; i++)
                        {
                            Ammos[i]++;
                            remain--;
                        }
                    }
                }
                else
                {
                    // Each pass gives every monster a Gaussian draw around maxInAver, truncated
                    // and capped by maxForOne and by the remainder. For example, 30 ammo over 6
                    // monsters gives maxForOne 14, maxInAver 4 and step about 1.11.
                    float step = (maxForOne - maxInAver) / 9f;
                    while (remain > 0)
                    {
                        for (int i = 0; i < monsterCount && remain > 0; i++)
                        {
                            float gaussianValue = global::Utils.RandomHelper.NextGaussian(maxInAver, step);
                            if (float.IsInfinity(gaussianValue) || float.IsNaN(gaussianValue) || float.IsNegativeInfinity(gaussianValue) || float.IsPositiveInfinity(gaussianValue))
                            {
                                gaussianValue = maxInAver;
                            }
                            int AmmoLimit = (int)Mathf.Abs(gaussianValue);
                            int add = Mathf.Min(AmmoLimit, maxForOne, remain);
                            Ammos[i] += add;
                            remain -= add;
                        }
                    }
                }
                // Sorted largest first. The shares always sum to totalAmmos, and each share is at
                // least 1.
                System.Array.Sort(Ammos, (a, b) => b.CompareTo(a));
            }
            return Ammos;
        }

        private readonly Dictionary<int, AmmoObtainInGameStruct> _confsAmmo = new Dictionary<int, AmmoObtainInGameStruct>();
    }
}
