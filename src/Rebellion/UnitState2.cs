/*
 * Lists unit statuses as bits of one 64-bit mask, so any set of them can be held, combined and
 * tested in one value.
 */
namespace Rebellion
{
    /// <summary>
    /// The statuses and immunities that modifiers set on a unit, one bit each.
    /// </summary>
    [System.Flags]
    public enum UnitState2 : long
    {
        /// <summary>
        /// None is 0, so testing (state &amp; None) == None is always true; it means no status and
        /// is not a bit of its own.
        /// </summary>
        None = 0,
        KnockOffBullet = 1L << 0,
        KnockOffUnit = 1L << 1,
        Critical = 1L << 2,
        NoMoveInput = 1L << 3,
        DamageImmue = 1L << 4,
        ContactDamage = 1L << 5,
        NoUnitCollision = 1L << 6,
        TrapImmune = 1L << 7,
        Stun = 1L << 8,
        Undead = 1L << 9,
        FireImmune = 1L << 10,
        IceImmune = 1L << 11,
        PoisonImmune = 1L << 12,
        AuraFireImmune = 1L << 13,
        AuraPoisonImmune = 1L << 14,
        KnockBackImmune = 1L << 15,
        InStealth = 1L << 16,
        HasStealth = 1L << 17,
        NoCostAmmo = 1L << 18,
        NoSwitchWeapon = 1L << 19,
        NoCameraShake = 1L << 20,
        ContactEffect = 1L << 21,
        ControllMultiplier = 1L << 22,
        FireDoubleDuration = 1L << 23,
        PoisonDoubleDuration = 1L << 24,
        PoisonMaster = 1L << 25,
        HealAddOne = 1L << 26,
        BodyAuraDamageDouble = 1L << 27,
        HSExplosion = 1L << 28,
        PierceOnCritilcal = 1L << 29,
        PopUpBullet = 1L << 30,
        /// <summary>
        /// From bit 31 up the long base is needed: with int, 1 &lt;&lt; 31 is the sign bit and 1
        /// &lt;&lt; 32 wraps back to bit 0.
        /// </summary>
        ReduceEnemyBulletSpeed = 1L << 31,
        MaxTakeDamage = 1L << 32,
        MinTakeDamage = 1L << 33,
        HeroRespawn = 1L << 34,
        LastCoin = 1L << 35,
        BestInitTreasureBox = 1L << 36,
        BetterTreasureBox = 1L << 37,
        /// <summary>
        /// TwoTreasureBox uses bit 38, which leaves bits 39 to 63 free for new statuses.
        /// </summary>
        TwoTreasureBox = 1L << 38,
    }
}
