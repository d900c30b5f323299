namespace Rebellion
{
    /// <summary>
    /// Difficulty of a run. The basement switch cycles between the first two values.
    /// </summary>
    public enum GameMode
    {
        Normal,
        Hard,
        Daily,
        Easy
    }
}
