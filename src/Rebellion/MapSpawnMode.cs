namespace Rebellion
{
    /// <summary>
    /// How spawns are spaced: overlapping one another or at intervals.
    /// </summary>
    public enum MapSpawnMode
    {
        Overlap,
        Interval,
    }
}
