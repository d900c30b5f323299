namespace Rebellion
{
    /// <summary>
    /// Mark shown on the mini map.
    /// </summary>
    public enum MarkKind
    {
        None,
        StartPosition,
        HeroPosition,
        CreepPosition,
        ChestPosition,
        GamblePosition,
        ShopPosition,
        BossPosition
    }
}
