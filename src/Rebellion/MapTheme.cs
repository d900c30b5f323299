namespace Rebellion
{
    /// <summary>
    /// Theme of a chain map; StageFactory makes the stage that decorates it (None: no stage).
    /// </summary>
    public enum MapTheme
    {
        Lake,
        Star,
        None
    }
}
