using System.Reflection;
using Rebellion.Item;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The pause and game over windows, opened through WindowManager as GameUI opens them, showing what
    /// their code computes from the run and the profile (the hero selection window: BasementTests).
    /// </summary>
    [Collection("Engine")]
    public class WindowTests
    {
        [Fact]
        public void ThePauseWindowShowsTheHeroLevelAndBothWeaponsWithTheirQualityFrames()
        {
            BattleScene.Fresh();
            UnitController hero = BattleScene.SpawnHero(Vector3.zero);
            hero.GetComponent<HeroWeaponCmp>().PickupWeapon(12000, 1, ItemQuality.green, new KVLib.KeyValue[3]);
            GameObject prefab = Resources.Load<GameObject>("Prefab/Window/Pause");

            // GameUI.OnClickHostPause
            var window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.Pause, new GameObject("Windows").transform, 0.8f)
                .GetComponent<PauseWindow>();
            window.SetHero(hero.Data);
            Engine.Step();

            Assert.Equal("weapon_12000", window.Weapon1Name);
            Assert.Same(prefab.GetComponent<PauseWindow>().greenbg, window.Weapon1ColorSprite);
            Assert.Equal("weapon_11002", window.Weapon2Name);
            Assert.Same(prefab.GetComponent<PauseWindow>().whitebg, window.Weapon2ColorSprite);
            Assert.True(window.transform.Find("Panel/Weapon2/Has").gameObject.activeSelf);
            Assert.False(window.transform.Find("Panel/Weapon2/None").gameObject.activeSelf);
            Assert.Equal(1, window.HeroLevel);
            // The weapons hold no random abilities and the hero no tarot: their icons stay blank.
            Assert.False(window.weapon1IconTrans.Find("icons").GetChild(0).GetComponent<Image>().enabled);
            Assert.False(window.tarotTrans.GetChild(0).GetChild(0).GetComponent<Image>().enabled);
        }

        [Fact]
        public void TheGameOverWindowShowsTheChapterReachedTheKillsAndTheHerosWeapons()
        {
            StartARun();
            UnitController hero = BattleScene.SpawnHero(Vector3.zero);
            ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.CreepKilledThisJourney, 12);

            GameOverUI window = EndTheRun(hero);

            Assert.Equal("2-3", window.ProgressLevel);
            Assert.Equal(12, window.KilledCreeps);
            Assert.Equal(0, ModuleLocator.Get<GameStatistics>().GetStat(StatType2.CreepKilledThisJourney));
            Assert.True(window.tombObj.activeSelf);
            Assert.Equal(1, window.HeroLevel);
            Assert.Equal("weapon_11002", window.Weapon1Name);
            Assert.True(window.transform.Find("PanelInfo/Weapon2/None").gameObject.activeSelf);
            // The run's reward comes from the server's game/end: the run's archive holds no chapter yet, so the loss is
            // sent as 1-0, the first stage: one medal.
            Assert.True(window.transform.Find("Panel/RewardText").gameObject.activeSelf);
            Assert.Equal(1, GuestAccount.Account.Medal);
        }

        [Fact]
        public void ALostRunDropsTheStreakAchievementsHeldPartway()
        {
            PlayerData player = StartARun();
            // Streak achievement 97 is partway (2 of 3), 98 reached (5).
            player.SetAchievements(new System.Collections.Generic.Dictionary<int, int> { { 97, 2 }, { 98, 5 } }, null);
            Engine.RunFrames(5);
            UnitController hero = BattleScene.SpawnHero(Vector3.zero);

            EndTheRun(hero);

            Assert.Equal(0, GuestAccount.Account.Achievements[97]);
            Assert.Equal(5, GuestAccount.Account.Achievements[98]);
            Assert.Equal(0, player.GetAchievementValues()[97]);
        }

        /// <summary>
        /// The battle scene with the player signed in at the game server stand-in (the loading
        /// scene's achievement table loaded) and a run started there (its ticket).
        /// </summary>
        private static PlayerData StartARun()
        {
            BattleScene.Fresh();
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("achievement");
            typeof(AchievementManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameServerStandIn.GameServer.Current = new GameServerStandIn.GameServer();
            HttpClient.Instance.SetUrl("http://localhost/api");
            PlayerData player = ModuleLocator.Get<PlayerData>();
            ModuleLocator.Get<LoginManager>().LoginAsGuest(ok => { });
            Engine.RunUntil(() => player.IsAllDataLoaded(), 60);
            bool started = false;
            ModuleLocator.Get<GameSessionManager>().StartNewGame(() => started = true);
            Engine.RunUntil(() => started, 10);
            return player;
        }

        /// <summary>
        /// The hero dies in chapter 2-3: GameUI.OnHeroKill keeps the hero's result, ShowGameOver
        /// opens the game over window, which shows the level and the hero once it has started.
        /// </summary>
        private static GameOverUI EndTheRun(UnitController hero)
        {
            var map = new GameObject("MapSystem");
            map.SetActive(false);
            map.AddComponent<MapSystem>().MapParent = new GameObject("MapParent", typeof(BoxCollider));
            map.SetActive(true);
            MapSystem.Instance2.ChapterIndex = 2;
            MapSystem.Instance2.RegionIndex = 3;
            // The run's save at the start of the level.
            ModuleLocator.Get<GameSessionManager>().Archive.HeroArchive = hero.GetComponent<HeroCmp>().GetArchive();

            var result = DailyChallengeEndUI.GetHeroData(hero.Data, false);
            var window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.GameOver, new GameObject("Windows").transform, 0.8f)
                .GetComponent<GameOverUI>();
            window.DelayStartEvent += () =>
            {
                window.SetPassedLevel(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
                window.SetHero(result);
            };
            Engine.RunFrames(120);
            return window;
        }
    }
}
