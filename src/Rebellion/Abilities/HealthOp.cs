namespace Rebellion.Abilities
{
    /// <summary>
    /// How an amount of health is read: as points, or as a percent of the maximum.
    /// </summary>
    public enum HealthOp
    {
        Const,
        MaxPercent,
    }
}
