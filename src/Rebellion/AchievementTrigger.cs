namespace Rebellion
{
    /// <summary>
    /// Events that advance achievement counters.
    /// </summary>
    public enum AchievementTrigger
    {
        Gold,
        KillCreap
    }
}
