using System;

namespace Rebellion
{
    /// <summary>
    /// Effect flags of a bullet (BulletCmp.BulletFlags); Normal is none of them.
    /// </summary>
    [Flags]
    public enum BulletFlags
    {
        Normal = 0,
        Critical = 1 << 0,
        Bounce = 1 << 1,
        Pierce = 1 << 2,
        Chaining = 1 << 3,
        Poison = 1 << 4,
        Fire = 1 << 5,
        Ice = 1 << 6,
        PoisonAdd = 1 << 7,
        IceAdd = 1 << 8
    }
}
