namespace Rebellion.Item
{
    /// <summary>
    /// Weapon properties that a modifier changes, one bit each in the order of ModifierProperty
    /// (flag = 1 &lt;&lt; property), so GetSetFlags splits a set.
    /// </summary>
    [System.Flags]
    public enum ItemFlag
    {
        BulletCout = 1 << 0,
        BulletAngle = 1 << 1,
        DriftAngle = 1 << 2,
        MaxAmmo = 1 << 3,
        LaserWidth = 1 << 4,
        AttackInterval = 1 << 5,
        ContinuousFireCount = 1 << 6,
        ContinuousFireInterval = 1 << 7,
        ContinuousFireChance = 1 << 8,
        Damage = 1 << 9,
        SearchRange = 1 << 10
    }
}
