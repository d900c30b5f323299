namespace Rebellion
{
    /// <summary>
    /// Chest grade; the chest tables weigh the types per map and the qualities per type.
    /// </summary>
    public enum ChestType
    {
        none,
        wooden,
        silver,
        golden,
        devil,
        basement,
        guide
    }
}
