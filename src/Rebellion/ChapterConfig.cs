using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// One chapter of the chapter configs (ChapterEditor): its place, kind, lighting colours and
    /// the boss rooms that its stages may use.
    /// </summary>
    [System.Serializable]
    public class ChapterConfig
    {
        public string Name;
        public int ChapterUpper;
        public int ChapterLower;
        public ChapterType ChapterType;
        public Color[] EnvironmentLightings;
        public bool DisableLargeMap;
        public BossRoom[] BossConfig;

        /// <summary>
        /// A boss room: its room number in the boss map names; test marks the one BossSelect
        /// picked.
        /// </summary>
        [System.Serializable]
        public class BossRoom
        {
            public int RoomNo;
            public bool test;
        }
    }
}
