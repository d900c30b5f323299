/*
 * Serializable array of level ids; the chest roller reads only the first entry.
 */
using UnityEngine;


namespace Rebellion
{
    [System.Serializable]
    public class MapDef
    {
        /// <summary>
        /// 关卡id，例如1-1，2-1，3-1
        /// </summary>
        [Tooltip("关卡id，例如1-1，2-1，3-1")] public int[] mapId;
    }
}
