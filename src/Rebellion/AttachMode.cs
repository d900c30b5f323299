namespace Rebellion
{
    /// <summary>
    /// How a spawned effect is placed on its unit.
    /// </summary>
    public enum AttachMode
    {
        AttachOrigin,
        Attach,
        FollowOrigin,
        FollowModelCenter,
        PenetrateModel,
    }
}
