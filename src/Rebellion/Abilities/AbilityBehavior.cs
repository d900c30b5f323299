namespace Rebellion.Abilities
{
    /// <summary>
    /// How an ability is cast; parsed from its config.
    /// </summary>
    [System.Flags]
    public enum AbilityBehavior
    {
        None = 0,
        NoTarget = 1 << 0,
        Target = 1 << 1,
        Point = 1 << 2,
        Passive = 1 << 3,
    }
}
