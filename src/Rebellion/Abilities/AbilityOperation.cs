namespace Rebellion.Abilities
{
    /// <summary>
    /// How a modifier's value acts on a stat.
    /// </summary>
    public enum AbilityOperation
    {
        Constant,
        Bonus,
        Percent,
        BonusPercent,
    }
}
