namespace Rebellion
{
    /// <summary>
    /// What draws a unit's model.
    /// </summary>
    public enum ModelKind
    {
        Sprite,
        Spine,
    }
}
