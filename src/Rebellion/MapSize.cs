namespace Rebellion
{
    /// <summary>
    /// Size class of a map; route and strength tables are keyed by it.
    /// </summary>
    public enum MapSize
    {
        Little,
        Medium,
        Large
    }
}
