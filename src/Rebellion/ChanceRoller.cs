/*
 * Decides, for each remaining slot, whether something is placed there, using one success chance
 * that rises as fewer slots remain and as the chapter number grows.
 */
using UnityEngine;
using Utils;

namespace Rebellion
{
    public static class ChanceRoller
    {
        private const float SlotFactor = 0.2f;
        private const float ChapterFactor = 0.15f;

        /// <summary>
        /// 剩余格子放置决策
        /// </summary>
        /// <param name="slotCount">剩余格子数量</param>
        /// <param name="chapter">章节</param>
        /// <param name="results">每个格子是否放置</param>
        /// <returns>伪随机 决定放置的格子数</returns>
        public static int RollSuccesses(int slotCount, int chapter, out bool[] results)
        {
            // Worked example: with 2 slots in chapter 2, c = 2*0.2 + 2*0.15 = 0.7, so each slot
            // passes when its draw falls below 0.7. A negative slotCount makes the array
            // allocation throw.
            float c = (4 - slotCount) * SlotFactor + chapter * ChapterFactor;
            results = new bool[slotCount];

            int s = 0;
            for (int i = 0; i < slotCount; i++)
            {
                bool p = UnityEngine.Random.Range(0f, 1f) < c;
                results[i] = p;
                if (p) s++;
            }

            return s;
        }
    }
}
