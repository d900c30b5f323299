namespace Rebellion.GameGuide
{
    /// <summary>
    /// Kind of object that a guide registers as a named target.
    /// </summary>
    public enum GuideTargetType
    {
        None,
        Hero,
        Creep,
        Chest,
        Protal,
        Prefab
    }
}
