namespace Rebellion
{
    /// <summary>
    /// Route entry: the room at MapIndex (counted from the end when Reverse) uses the map MapName.
    /// </summary>
    [System.Serializable]
    public class MapIndex_MapName
    {
        public int MapIndex;
        public bool Reverse;
        public string MapName;
    }
}
