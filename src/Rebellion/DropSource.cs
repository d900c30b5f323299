namespace Rebellion
{
    /// <summary>
    /// What a route's drop entry drops from: any monster, the map's last monster, or the chapter's
    /// boss.
    /// </summary>
    public enum DropSource
    {
        Monster,
        Map,
        Chapter
    }
}
