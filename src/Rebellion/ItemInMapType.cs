using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Route entry: a prefab placed at Position in the Index-th room of kind MapType, Count giving
    /// how many.
    /// </summary>
    [System.Serializable]
    public class ItemInMapType
    {
        public MapCellType MapType;
        public int Index;
        public string ItemPrefab;
        public int[] Count;
        public Vector2 Position;
    }
}
