namespace Rebellion
{
    /// <summary>
    /// What a bullet did when it met a unit or an object.
    /// </summary>
    public enum HitResult
    {
        NotHit,
        Hitted,
        Pierce,
        Pierce2,
        Bounce,
    }
}
