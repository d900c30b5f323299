namespace Rebellion
{
    /// <summary>
    /// The monster set of a route; config tables give it as a number.
    /// </summary>
    public enum MonsterType
    {
        Normal,
        DailyChallenge,
        DailyChallengeBadass,
        DailyChallengeWolf,
    }
}
