/*
 * Loads soul rows keyed by chapter number alone and rolls a soul amount for a chapter; Load must
 * run first.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Rebellion
{
    [System.Serializable]
    public class SoulObtainInGameStruct
    {
        public int Chapter;
        public int BaseSoul;
        public int RandomSoulMax;
    }
    
    public class SoulTable
    {
        private Dictionary<int, SoulObtainInGameStruct> _confsSoul = new Dictionary<int, SoulObtainInGameStruct>();
        
        /// <summary>
        /// 根据章获得掉落灵魂数
        /// </summary>
        public int RollSoul(int chapterUpper)
        {
            // Adds 0 to RandomSoulMax inclusive, so a roll never drops below BaseSoul. A missing
            // chapter yields 0 rather than -1.
            if (_confsSoul.TryGetValue(chapterUpper, out var conf))
            {
                return conf.BaseSoul + Random.Range(0, conf.RandomSoulMax + 1);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Replaces all rows; Dictionary.Add throws on a repeated Chapter.
        /// </summary>
        public void Load(SoulObtainInGameStruct[] confs)
        {
            _confsSoul.Clear();
            foreach (var conf in confs)
            {
                _confsSoul.Add(conf.Chapter, conf);
            }
        }
    }
}
