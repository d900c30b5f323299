namespace Rebellion
{
    /// <summary>
    /// Route entry: a prefab placed in the room at MapIndex, Count giving how many.
    /// </summary>
    [System.Serializable]
    public class ItemInMap
    {
        public int MapIndex;
        public bool Reverse;
        public string ItemPrefab;
        public int[] Count;
    }
}
