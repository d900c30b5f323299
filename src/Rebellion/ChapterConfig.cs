using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// One chapter of the chapter configs (ChapterEditor): its place, kind, lighting colours and
    /// the bosses that its stages may use.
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
        public ChapterBossConfig[] BossConfig;
    }
}
