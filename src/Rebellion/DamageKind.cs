namespace Rebellion
{
    /// <summary>
    /// What a hit is made of; a hit may carry several kinds at once.
    /// </summary>
    [System.Flags]
    public enum DamageKind
    {
        None = 0,
        Normal = 1 << 0,
        Critical = 1 << 1,
        Fire = 1 << 2,
        Ice = 1 << 3,
        Poison = 1 << 4,
        IgnoreArmor = 1 << 5,
        IceAdd = 1 << 6,
        PoisonAdd = 1 << 7,
        ArmorAddOne = 1 << 8,
    }
}
