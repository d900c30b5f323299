namespace Rebellion
{
    /// <summary>
    /// What the hero's action button does now.
    /// </summary>
    public enum HeroState
    {
        Normal,
        Attack,
        Pickup,
    }
}
