/*
 * Holds coin rows per chapter and route, rolls a coin amount for a chapter and route, and splits a
 * coin total into per-monster shares. Load must run first, because RollCoins rebuilds the key with
 * the same MakeKey formula that Load used. The split and its sample logger are static and never
 * read the table.
 */
using UnityEngine;
using System.Collections.Generic;
using KVLib;


namespace Rebellion
{
    [System.Serializable]
    public class CoinObtainInGameStruct
    {
        public int ChapterUpper;
        public int ChapterLower;
        public RouteType Route;

        public int BaseCoin;
        public int RandomCoinMax;
    }

    public class CoinTable
    {
        private Dictionary<int, CoinObtainInGameStruct> _confsCoin = new Dictionary<int, CoinObtainInGameStruct>();

        /// <summary>
        /// Replaces all rows; a repeated chapter and route makes Dictionary.Add throw.
        /// </summary>
        public void Load(CoinObtainInGameStruct[] confs)
        {
            _confsCoin.Clear();
            foreach (var conf in confs)
            {
                int key = MakeKey(conf.ChapterUpper, conf.ChapterLower, conf.Route);
                _confsCoin.Add(key, conf);
            }
        }

        public static int MakeKey(Chapter ch, RouteType mr)
        {
            return MakeKey(ch.Upper, ch.Lower,mr);
        }

        public static int MakeKey(int upper, int lower, RouteType mr)
        {
            return upper * 1000000 + lower * 1000 + (int)mr;
        }
        /// <summary>
        /// -1 marks a missing row. Otherwise BaseCoin 20 with RandomCoinMax 5 yields 15 to 25,
        /// because the int upper bound is exclusive.
        /// </summary>
        public int RollCoins(int chapterUpper, int chapterLower, RouteType route)
        {
            var key = MakeKey(chapterUpper, chapterLower, route);
            if (_confsCoin.TryGetValue(key, out var conf))
            {
                return conf.BaseCoin + Random.Range(-conf.RandomCoinMax, conf.RandomCoinMax + 1);
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Calculates how many coins should be dropped by each monster.
        /// </summary>
        public static int[] SplitCoinsRandomly(int totalCoins, int maxMonsterCount)
        {
            // The count is drawn from min(5, total, max) to min(15, total, max) inclusive. For
            // example, 100 coins and 20 monsters gives 5 to 15 shares, while 3 coins gives exactly
            // 3 shares of 1.
            int monsterCount = Random.Range(Mathf.Min(5,totalCoins, maxMonsterCount), Mathf.Min(15,totalCoins, maxMonsterCount) + 1);
            int[] coins = new int[monsterCount];
            for (int i = 0; i < monsterCount; i++)
            {
                coins[i] = 1;
            }

            int remain = totalCoins - monsterCount;

            if (remain > 0)
            {
                int maxForOne = totalCoins / 2 - 1;
                int maxInAver = totalCoins / monsterCount - 1;
                // 7 coins over 5 monsters gives maxInAver 0, so the remainder of 2 goes
                // round-robin and the shares become 2, 2, 1, 1, 1. 10 coins over 5 gives maxInAver
                // 1 and maxForOne 4, so the Gaussian path runs.
                if (maxInAver < 1 || maxForOne < 1)
                {
                    while (remain > 0)
                    {
                        for (int i = 0; i < monsterCount && remain > 0; i++)
                        {
                            coins[i]++;
                            remain--;
                        }
                    }
                }
                else
                {
                    // A draw that truncates to 0 adds nothing, so the while loop keeps making
                    // passes until the remainder is spent. Every share stays at least 1, and the
                    // shares sum to totalCoins.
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
                            int coinLimit = (int)Mathf.Abs(gaussianValue);
                            int add = Mathf.Min(coinLimit, maxForOne, remain);
                            coins[i] += add;
                            remain -= add;
                        }
                    }
                }
                System.Array.Sort(coins, (a, b) => b.CompareTo(a));
            }
            return coins;
        }

        /// <summary>
        /// Debug helper: picks a total from 7 to 999 and splits it over at most 20 monsters. It
        /// then logs the total, each share and their sum, which equals the total.
        /// </summary>
        public static void LogCoinSplitSample()
        {
            int coin_total = UnityEngine.Random.Range(7, 1000);
            Debug.Log("总共有金币:" + coin_total + "枚");
            var ss = SplitCoinsRandomly(coin_total, 20);
            int max = 0;
            foreach (var s in ss)
            {
                Debug.Log(s);
                max += s;
            }
            Debug.Log(max);
        }
    }
}
