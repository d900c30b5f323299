namespace Rebellion
{
    /// <summary>
    /// State of a forge entry: unlocked, open to unlock, or not yet found.
    /// </summary>
    public enum ForgeItemState
    {
        Unlock,
        Open,
        Unknow
    }
}
