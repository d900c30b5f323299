namespace Rebellion
{
    /// <summary>
    /// How a spawned effect is placed on its unit.
    /// </summary>
    public enum AttachMode
    {
        AttachOrigin,
        FollowOrigin,
        FollowModelCenter,
        PenetrateModel,

        // The same mode under the name that Ability2's effects read (spawned on the unit and attached to its model).
        Attach = FollowOrigin,
    }
}
