namespace Rebellion
{
    /// <summary>
    /// Interactive props of the basement, each opening one system.
    /// </summary>
    public enum PropType
    {
        GameEntry,
        StartGame,
        SwitchGameMode,
        DailyChallenge,
        DailyReward,
        Shop,
        LuckyDraw,
        Achievement,
        Collections,
        Forge,
        Statistic,
        Donation,
        Advertisement,
        HeroLevelUp,
        HeroSpeedUpgrade,
        SelectPet,
        PetUpgrade,
        PetLifeUpgrade,
        PetAttackUpgrade,
        Prison,
        Gate
    }
}
