namespace Rebellion
{
    /// <summary>
    /// Progress of one achievement: not reached, reached and waiting for its reward, or rewarded.
    /// </summary>
    public enum AchievementState
    {
        NoReceive,
        Complete,
        HasReceive
    }
}
