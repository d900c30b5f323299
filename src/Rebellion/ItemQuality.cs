namespace Rebellion
{
    /// <summary>
    /// Item rarity. Tables store it as an int (0 white … 4 golden); per-quality statistics are
    /// the value plus 10.
    /// </summary>
    public enum ItemQuality
    {
        white,
        green,
        blue,
        purple,
        golden,
        pink,
        black
    }
}
