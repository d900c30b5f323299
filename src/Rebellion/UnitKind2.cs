namespace Rebellion
{
    /// <summary>
    /// The kind of a unit; abilities filter their targets on any combination of kinds.
    /// </summary>
    [System.Flags]
    public enum UnitKind2
    {
        None = 0,
        Hero = 1 << 0,
        Creep = 1 << 1,
        Pet = 1 << 2,
        Boss = 1 << 3,
        BossOrgan = 1 << 4,
        Bullet = 1 << 5,
        Destructible = 1 << 6,
        Trap = 1 << 7,
        Oil = 1 << 8,
        Summon = 1 << 9,
        All = Hero | Creep | Pet | Boss | BossOrgan | Bullet | Destructible | Trap | Oil | Summon,
    }
}
