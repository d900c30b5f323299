namespace Rebellion
{
    /// <summary>
    /// Route entry: the room at MapIndex (counted from the end when Reverse) becomes MapType by
    /// Chance.
    /// </summary>
    [System.Serializable]
    public class MapIndex_MapType_Chance
    {
        public int MapIndex;
        public bool Reverse;
        public MapCellType MapType;
        public float Chance;
    }
}
