/*
 * Gives each window an id counting up from 0 at Login, in the order written.
 */
namespace Rebellion
{
    /// <summary>
    /// Windows that WindowManager opens. Each name is also the name of the window prefab under
    /// Resources/Prefab/Window.
    /// </summary>
    public enum WindowId
    {
        /// <summary>
        /// Every later member counts up by one from here, so a member inserted in the middle
        /// changes the number of each window after it.
        /// </summary>
        Login,
        ChooseGameMode,
        SelectHero,
        SelectPet,
        Setting,
        Pause,
        Respawn,
        GameOver,
        MissionCompleted,
        GetItem,
        OpenBox,
        Shop,
        LuckyDraw,
        Achievement,
        Collections,
        Forge,
        Statics,
        Donation,
        RongYao,
        DailyReward,
        DailyChallenge,
        DailyChallengeEnd,
        DailyChallengePopupPanel,
        UpgradeHero,
        UpgradeWeapon,
        HeroSpeedUpgrade,
        PetUpgrade,
        PetLifeUpgrade,
        PetAttackUpgrade,
        /// <summary>
        /// The Replece spellings have to stay as written, because each name must match its prefab's
        /// name.
        /// </summary>
        RepleceWeapon2,
        RepleceWeapon2Ability,
        RepleceWeaponAbility,
        RepleceOrnamentUI,
        RemoveOrnamentUI,
        RemoveWeaponUI,
        ManualSetSpeedAndGold,
        ManualLoadAbility,
        ManualSetRoute,
        ManualSpawnCreep,
        ManualSetInsertMap
    }
}
