/*
 * Per-hero progress record whose NotifyLevelChanged invokes the optional callback with the current
 * Level and always returns true.
 */
using System;

namespace Rebellion
{
    /// <summary>
    /// 技能数据
    /// </summary>
    public class HeroProgress
    {

        public int HeroId;
        public int Level;
        public Action<int> OnLevelChanged;//升级之前的处理
        public int[] SkillIds;
        public bool IsUnlocked;

        public bool NotifyLevelChanged()
        {
            if (OnLevelChanged != null)
            {
                OnLevelChanged(Level);
            }
            return true;
        }
    }
}
