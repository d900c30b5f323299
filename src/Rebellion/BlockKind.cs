namespace Rebellion
{
    /// <summary>
    /// What a bullet does when it meets a sword (BulletCmp.BlockType); None lets the sword rules run.
    /// </summary>
    public enum BlockKind
    {
        None = 0,
        Bounce = 1,
        Block = 2
    }
}
