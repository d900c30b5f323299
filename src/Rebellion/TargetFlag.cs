namespace Rebellion
{
    /// <summary>
    /// The attack styles of a unit that target filters ask for.
    /// </summary>
    [System.Flags]
    public enum TargetFlag
    {
        None = 0,
        Melee = 1 << 0,
        Ranged = 1 << 1,
        Summon = 1 << 2,
        All = Melee | Ranged | Summon,
    }
}
