namespace Rebellion
{
    /// <summary>
    /// One pair of the next-route map as the map archive keeps it.
    /// </summary>
    [System.Serializable]
    public class MapEntryRecord
    {
        public int X;
        public int Y;
    }
}
