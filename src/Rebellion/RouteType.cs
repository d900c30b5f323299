namespace Rebellion
{
    /// <summary>
    /// Route of a chapter's route table (the route config's RouteType). Ordinary routes use values
    /// past the named ones. Daily and Boss are the daily and boss routes under the
    /// names the boss drop code uses.
    /// </summary>
    public enum RouteType
    {
        Origin,
        BossRoute,
        DailyChallengeRoute,
        Test,
        Daily = DailyChallengeRoute,
        Boss = BossRoute
    }
}
