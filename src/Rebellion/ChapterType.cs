namespace Rebellion
{
    /// <summary>
    /// Kind of a chapter in the chapter configs; Unknown asks for every kind.
    /// </summary>
    public enum ChapterType
    {
        Unknown,
        Normal,
        Battle,
        Boss,
        Guide,
        Basement
    }
}
