namespace Rebellion
{
    /// <summary>
    /// Route entry: an extra room of MapType is inserted by Chance.
    /// </summary>
    [System.Serializable]
    public class MapType_Chance
    {
        public MapCellType MapType;
        public float Chance;
    }
}
