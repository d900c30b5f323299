using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// A boss a chapter's stage may use: its room number in the boss map names, the boss prefab
    /// and its position in the room's tilemap; test marks the one BossSelect picked.
    /// </summary>
    [System.Serializable]
    public class ChapterBossConfig
    {
        public int RoomNo;
        public GameObject BossPrefab;
        public Vector2 BossOriginPosition;
        public bool test;
    }
}
