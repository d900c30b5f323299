/*
 * Names the player's lifetime counters and records, with fixed numbers in blocks starting at 0, 10
 * and 20.
 */
namespace Rebellion
{
    /// <summary>
    /// The player's lifetime statistics. The weapons collected of each quality are 10 plus the quality.
    /// </summary>
    public enum StatType2
    {
        TotalPlayedTimes,
        TotalGameTime,
        TotalClearanceTimes,
        ShortestNormalClearanceTime,
        ShortestHardClearanceTime,
        TotalGold,
        MaximumGold,
        TotalSoul,
        MaximumSoul,
        /// <summary>
        /// CollecttedWeapon takes 9 implicitly, just below the per-quality block; 14 to 19 stay
        /// unused.
        /// </summary>
        CollecttedWeapon,
        CollecttedWhiteWeapon = 10,
        CollecttedGreenWeapon,
        CollecttedBlueWeapon,
        CollecttedPurpleWeapon,
        CreepKilled = 20,
        NormalCreepKilled,
        HardCreepKilled,
        CreepKilledThisJourney,
        BossKilled,
        KilledByNormalCreep,
        KilledByHardCreep,
        KilledByBoss,
        HeroDeathTimes,
        OpenedTreasureBox,
        UsedPortal,
        EnteredRoom,
        UnlockedWeapon,
        EnterNormalChapter1,
        EnterNormalChapter2,
        EnterNormalChapter3,
        EnterHardChapter1,
        EnterHardChapter2,
        EnterHardChapter3,
        EnterHardChapter4,
        NormalRoadChapterUpper1,
        HardRoadChapterUpper1,
        /// <summary>
        /// EnterNormalChapter4 comes out at 42, not next to the other normal chapters at 33 to 35,
        /// because it continues the implicit count from CreepKilled = 20.
        /// </summary>
        EnterNormalChapter4,
    }
}
