namespace Rebellion.Abilities
{
    /// <summary>
    /// The weapon properties that an item ability modifies; parsed from the keys of its Properties block.
    /// </summary>
    public enum ModifierProperty
    {
        BulletCout,
        BulletAngle,
        DriftAngle,
        MaxAmmo,
        LaserWidth,
        AttackInterval,
        ContinuousFireCount,
        ContinuousFireInterval,
        ContinuousFireChance,
        Damage,
        SearchRange,
    }
}
