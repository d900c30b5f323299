namespace Rebellion
{
    /// <summary>
    /// Opening state of a chest; a new chest is locked.
    /// </summary>
    public enum ChestState
    {
        Lock,
        Unlocking,
        Unlock
    }
}
