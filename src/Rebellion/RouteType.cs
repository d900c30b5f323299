namespace Rebellion
{
    /// <summary>
    /// Route of a chapter's route table (the route config's RouteType). Ordinary routes use values
    /// past the named ones. FJIPFBHLNML and ODDHCBCCBGH are the daily and boss routes under the
    /// names the boss drop code uses.
    /// </summary>
    public enum RouteType
    {
        Origin,
        BossRoute,
        DailyChallengeRoute,
        Test,
        FJIPFBHLNML = DailyChallengeRoute,
        ODDHCBCCBGH = BossRoute
    }
}
