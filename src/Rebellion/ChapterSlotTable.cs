/*
 * Keeps one slot-count probability table per chapter and draws a slot count for a requested
 * chapter by weighted random choice. SetChapters must fill the table before RollSlotCount can
 * return anything other than 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// 章节与随机刷怪格子数的概率关系
    /// </summary>
    public class ChapterSlotTable
    {
        /// <summary>
        /// 清空并录入章节与随机刷怪格子数的概率关系配置
        /// </summary>
        public void SetChapters(Chapter_SlotCount_Probability[] configs)
        {
            chapterProbabilities.Clear();

            // 录入章节与随机刷怪格子数的概率关系配置
            foreach (Chapter_SlotCount_Probability config in configs)
            {
                // Dictionary.Add throws when two configs share a Chapter, so each chapter may
                // appear only once; entries added before the throw stay in the table.
                chapterProbabilities.Add(config.Chapter, config);
            }
        }

        /// <summary>
        /// 伪随机获取章节基础随机刷怪格子数
        /// </summary>
        public int RollSlotCount(int chapter)
        {
            // An unknown chapter, including every chapter before SetChapters is called, yields 0
            // slots.
            if (!chapterProbabilities.TryGetValue(chapter, out Chapter_SlotCount_Probability probability))
                return 0;

            float[] probs = new float[probability.SlotCount_Probs.Length];
            for (int i = 0; i < probs.Length; i++)
            {
                probs[i] = probability.SlotCount_Probs[i].Prob;
            }

            // The weights are copied in the same order as SlotCount_Probs, so the index drawn over
            // them reads the matching SlotCount.
            int index = RandomHelper.WeightedIndex(probs);
            return probability.SlotCount_Probs[index].SlotCount;
        }

        // 章节与随机刷怪格子数的概率关系
        private readonly Dictionary<int, Chapter_SlotCount_Probability> chapterProbabilities = new Dictionary<int, Chapter_SlotCount_Probability>();
    }
}
