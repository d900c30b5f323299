namespace Rebellion.Abilities
{
    /// <summary>
    /// The attributes that modifiers carry and combine on a unit.
    /// </summary>
    [System.Flags]
    public enum AbilityAttribute
    {
        None = 0,
        Fire = 1 << 0,
        Ice = 1 << 1,
        Poison = 1 << 2,
        Pierce = 1 << 3,
        Chaining = 1 << 4,
        Bounce = 1 << 5,
        InfectFire = 1 << 6,
        Slow = 1 << 7,
        Stun = 1 << 8,
    }
}
