/*
 * Serializable achievement table rows, and a wrapper that holds them in one named array.
 * JsonUtility needs the wrapper because it cannot read a bare top-level array.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [Serializable]
    public class AchievementDef
    {
        public int Id;
        public int Style;
        public string Type;
        public string Name;
        public int Level;
        public int Count;
        public string Desc;
        public string Icon;
        public int Award;
        public int AwardType;
        public int Pattern;
    }
    [Serializable]
    public class AchievementDefArray
    {
        public AchievementDef[] Achievements;
    }
}
