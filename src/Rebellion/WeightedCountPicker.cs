/*
 * Holds parallel lists of drop counts and weights and draws one count by weighted random choice. A
 * static helper splits a number of monsters over a randomly sized set of slots. Each slot in the
 * split gets at least one monster, and when a remainder exists the parts come back in descending
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// BMD掉落结果
    /// </summary>
    public class WeightedCountPicker
    {
        /// <summary>
        /// 清空并录入BMD掉落配置
        /// </summary>
        public void SetEntries(SoulPiece_Count_Prob[] configs)
        {
            counts.Clear();
            probs.Clear();

            // 录入BMD掉落配置
            foreach (SoulPiece_Count_Prob config in configs)
            {
                // counts and probs stay index-aligned; PickCount depends on this.
                counts.Add(config.SoulPieceCount);
                probs.Add(config.SoulPieceProb);
            }
        }

        /// <summary>
        /// 伪随机掉落BMD
        /// </summary>
        public int PickCount()
        {
            // The index drawn over probs is used to read counts, so both lists must hold the same
            // number of entries in the same order.
            int index = RandomHelper.WeightedIndex(probs.ToArray());
            return counts[index];
        }

        /// <summary>
        /// 将数量为N的怪平分成M(尽量)份
        /// 考虑掉落情况下
        /// </summary>
        /// <param name="monsterCount">怪物数量</param>
        /// <param name="slotCount">BMD格子数量</param>
        /// <returns>每个格子需要掉落的BMD数量</returns>
        public static int[] SplitIntoParts(int monsterCount, int slotCount)
        {
            // 随机决定使用的格子数 每个格子至少1个
            int c = UnityEngine.Random.Range(Mathf.Min(new[] { 2, monsterCount, slotCount }), Mathf.Min(monsterCount, slotCount) + 1);
            // Random.Range with an int max excludes the max, so c ranges from min(2, monsters,
            // slots) to min(monsters, slots) inclusive. For example, 10 monsters and 4 slots give
            // c in 2..4, while 0 monsters or 0 slots give c = 0 and an empty array.
            int[] result = new int[c];
            for (int i = 0; i < c; i++) result[i] = 1;
            int r = monsterCount - c;

            if (c > 0 && r > 0)
            {
                // For 10 monsters with c = 3: lower_limit = 4, perCount = 2 and r = 7, so the
                // Gaussian branch runs.
                int lower_limit = (monsterCount / 2) - 1;    // 每次分配的上限
                int perCount = (monsterCount / c) - 1;        // 均分到每个格子中掉落数
                if (perCount < 1 || lower_limit < 1)
                {
                    // Small totals take this branch: 5 monsters over 3 slots gives perCount 0, the
                    // remainder 2 goes out one per slot, and the result is 2,2,1.
                    while (r > 0) // 均分数不足时 剩余怪逐个轮流分配到每个格子
                    {
                        for (int i = 0; i < c && r > 0; i++)
                        {
                            result[i] += 1;
                            r -= 1;
                        }
                    }
                }
                else // 剩余怪按正态分布 递增 每次不超过上限(lower_limit)
                {
                    // The spread is a ninth of the gap between the cap and the mean; with
                    // lower_limit 4 and perCount 2 that is about 0.22.
                    float dev = (lower_limit - perCount) / 9f;
                    while (r > 0)
                    {
                        for (int i = 0; i < c && r > 0; i++)
                        {
                            float u = RandomHelper.NextGaussian(perCount, dev);
                            if (float.IsInfinity(u) ||
                                float.IsNaN(u) ||
                                float.IsNegativeInfinity(u) ||
                                float.IsPositiveInfinity(u))
                                u = perCount;

                            // The draw is truncated toward zero after taking its absolute value. A
                            // draw below 1 gives that slot a quota of 0 for this pass, and the
                            // outer loop repeats until r is spent.
                            int mu = (int)Mathf.Abs(u);
                            int quota = Mathf.Min(new[] { mu, lower_limit, r });
                            result[i] += quota;
                            r -= quota;
                        }
                    }
                }


                // Sorting descending puts the largest share first; without a remainder every entry
                // is already 1.
                Array.Sort(result, (left, right) => right - left);
            }

            return result;
        }

        // BMD数据
        private readonly List<int> counts = new List<int>();
        private readonly List<float> probs = new List<float>();
    }
}
