namespace Rebellion.Item
{
    /// <summary>
    /// Weapon properties that a modifier changes; one bit each, so GetSetFlags splits a set.
    /// </summary>
    [System.Flags]
    public enum ItemFlag
    {
        None = 0,
        Damage = 1 << 0,
        AttackInterval = 1 << 1,
        BulletCout = 1 << 2,
        BulletAngle = 1 << 3,
        ContinuousFireCount = 1 << 4,
        ContinuousFireInterval = 1 << 5,
        ContinuousFireChance = 1 << 6,
        DriftAngle = 1 << 7,
        SearchRange = 1 << 8,
        LaserWidth = 1 << 9,
        MaxAmmo = 1 << 10
    }
}
