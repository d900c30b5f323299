namespace Rebellion
{
    /// <summary>
    /// Whom a statue's blessing goes to.
    /// </summary>
    public enum StatueType
    {
        ToCreep,
        ToHero
    }
}
