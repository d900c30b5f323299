namespace Rebellion
{
    /// <summary>
    /// Theme of a chain map; StageFactory makes the stage that decorates it.
    /// </summary>
    public enum MapTheme
    {
        Lake,
        Star
    }
}
