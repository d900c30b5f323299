/*
 * Holds one hero's state and parses its id lazily from text. Reporting a level first runs the
 * OnLevelChanged callback with the current Level. It then sends an analytics event carrying the
 * device id, the hero id text and the level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 武将数据
    /// </summary>
    public class HeroData2
    {
        private int _heroId;
        public string HeroIdText;
        public int Level;
        public Action<int> OnLevelChanged;//升级之前的处理
        public int Experience;
        public int Power;
        public int Skill;
        public int Quality;
        public List<int> UnlockedSlots = new List<int>();

        public int HeroId
        {
            get
            {
                // The parse runs only while the cached id is 0. A failed parse logs an error and
                // leaves 0, so later reads try again.
                if (_heroId == 0 && !int.TryParse(HeroIdText, out _heroId))
                {
                    Debug.LogError("error hero_id:" + HeroIdText);
                }
                return _heroId;
            }
        }

        public bool ReportHeroLevel()
        {
            if (OnLevelChanged != null)
            {
                OnLevelChanged(Level);
            }
            string eventName = StatTracker.Instance.UpgradeHeroMessage;
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes.Add("user_id", PlayerProfile.Instance.DeviceId);
            attributes.Add("hero_id", HeroIdText);
            attributes.Add("hero_level", Level);
            Umeng.AnalyticsTracker.Event(eventName, attributes);
            return true;
        }

        public void MarkUnlocked()
        {
            UnlockedSlots.Add(0);
        }

        public bool CanUpgradeTo(int level)
        {
            // True only when Level exceeds level by at least 2. For example, Level 5 passes for
            // level 3 but not for level 4.
            return Level > (level + 1);
        }
    }

}
