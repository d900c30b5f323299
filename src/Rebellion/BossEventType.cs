namespace Rebellion
{
    /// <summary>
    /// Events that a boss organ raises through BossController.CustomEvent.
    /// </summary>
    public enum BossEventType
    {
        TargetHit = 0
    }
}
