namespace Rebellion
{
    /// <summary>
    /// How a unit's model shows its death.
    /// </summary>
    [System.Flags]
    public enum DeathFlags
    {
        None = 0,
        Normal = 1 << 0,
        KnockOff = 1 << 1,
    }
}
