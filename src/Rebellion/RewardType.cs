namespace Rebellion
{
    /// <summary>
    /// Kind of a reward shown or granted (HeroRecord.Hero); the amount or id is in HeroRecord.Level.
    /// </summary>
    public enum RewardType
    {
        gold,
        diamond,
        hero,
        weapon,
        component,
        ornament,
        DailyChallengeTicket,
        NormalBoxCoin,
        GoldBoxCoin,
        DoubleBoxCoin,
        weaponScroll,
        componentScroll,
        ornamentScroll,
        OpenSystem,
        OpenHero
    }
}
