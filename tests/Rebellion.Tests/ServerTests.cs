using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The server stand-in's jobs, reached from the start's scenes as a player reaches them: honors,
    /// prices from the server's settings and the data, the test check, and accounts kept in the
    /// save folder across starts.
    /// </summary>
    [Collection("Engine")]
    public class ServerTests
    {
        [Fact]
        public void AnHonorEarnedInARunAndClaimedInTheHonorWindowOpensTheForgeOnTheNextStartWhichBuildsAtItsPrice()
        {
            try
            {
                // A run started at the server (as the game-over window's Again starts one) and lost in chapter 1-0: its
                // stage wins the medals of honor 2's count (five a stage here).
                PlayerData player = GameSceneSetup.SignedIn();
                GameServer.Current.MedalsPerStage = 5;
                GameSessionManager session = ModuleLocator.Get<GameSessionManager>();
                player.UpdateTaskProgress(1, 1);
                player.ExtraCounter = 10001;   // hero 10001, the hero of the last run
                session.StartNewGame(() => { session.IsSessionBusy = true; SceneManager.LoadScene("Game"); });
                Assert.True(Engine.RunUntil(() => session.Archive.ChapterUpper == 1 && session.ArchiveId != 0, 300));
                int won = -1;
                session.EndGame(false, (medal, coins, gold, doubled) => won = medal);
                Assert.True(Engine.RunUntil(() => won >= 0, 10));
                Assert.Equal(5, won);
                Assert.Equal(5, player.Medal);

                // Honor 3 needs ten medals: the server refuses it (the window's own check passed over).
                player.ReceiveHonorReward(ConfigManager.Instance.GetRongYaoConfig(3), null);
                Engine.RunFrames(3);
                Assert.False(player.HasMedal(3));

                // The basement's honor window: the player taps honor 1 (no medals needed: 100 gold), then honor 2 (the forge).
                Basement(player);
                GameUI.Instance.transform.Find("TopPanel/Rongyao").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Engine.Step();
                Transform list = Object.FindObjectOfType<RongYaoUI>().transform.Find("Scroll View/Viewport/Content/Right/list");
                Tap(list, "Item1/bn");
                Assert.True(Engine.RunUntil(() => player.HasMedal(1) && player.Gold == 1100, 10));
                Tap(list, "Item2/bn");
                Assert.True(Engine.RunUntil(() => player.HasMedal(2), 10));
                Assert.Equal(new[] { 1, 2 }, GuestAccount.Account.Honors);

                // The next start: the server reads its accounts back, the title signs in with the saved session, and
                // the hero picked in the basement walks onto the forge, which opens.
                player = NextStart();
                Assert.True(player.IsMedalTwoAwarded());
                Assert.Equal(5, player.Medal);
                Assert.Equal(1100, player.Gold);
                Basement(player);
                Tap(TapHero(10001).transform, "Panel/RightPanel/SelectButton");
                Engine.RunFrames(5);
                BasementController.Instance.transform.Find("Interactable/Forge").GetComponent<BasementProp>().OnPickUp(GameController.Instance.HeroEntity.GetController());
                Engine.Step();
                Assert.Equal(WindowId.Forge, Singleton<WindowManager>.Instance.CurrentWindow.WindowType);

                // The forge selects its first weapon, 11001 (quality 1): its Make button builds it for
                // upgrade.json's price, 100 gold and 5 weapon parts (which the account is given here).
                GuestAccount.Account.Parts["weapon"] = 5;
                player.RequestUserInfo();
                Assert.True(Engine.RunUntil(() => player.IsAllDataLoaded(), 30));
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "RightPanel/WeaponPanel/ForeButton");
                Assert.True(Engine.RunUntil(() => player.Gold == 1000, 10));
                Assert.Equal(0, player.WeaponParts);
                Assert.Equal(0, GuestAccount.Account.Parts["weapon"]);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheHeroWindowPricesTheUpgradeFromTheServersSettingsAndRefusesItWithTooLittleGold()
        {
            try
            {
                // An account with 60 gold and the 5 parts of hero 10001 that level 2 needs.
                PlayerData player = GameSceneSetup.SignedIn();
                GameServer.Account account = GuestAccount.Account;
                account.Gold = 60;
                account.HeroParts[10001] = 5;
                player.RequestUserInfo();
                Assert.True(Engine.RunUntil(() => player.IsAllDataLoaded(), 30));
                Basement(player);
                // The shop's list holds the day's free offers, which the basement's shop prop reads.
                Assert.True(ModuleLocator.Get<ShopManager2>().HasFreeItems());

                // Hero 10001's window: the price of level 2 comes from the config reply (ServerSettings.LevelRewards).
                SelectHeroWindow window = TapHero(10001);
                Assert.Equal(100, window.UpgradePrice);
                Tap(window.transform, "Panel/LeftPanel/UpgradeButton");
                Engine.RunFrames(3);
                Assert.NotNull(Object.FindObjectOfType<Popup>());
                Assert.Equal(1, account.Heroes[10001]);

                // Honor 1 brings 100 gold: the upgrade is taken at the same price, with the parts.
                player.ReceiveHonorReward(ConfigManager.Instance.GetRongYaoConfig(1), items => { });
                Assert.True(Engine.RunUntil(() => player.Gold == 160, 10));
                Tap(window.transform, "Panel/LeftPanel/UpgradeButton");
                Assert.True(Engine.RunUntil(() => player.FindHeroById(10001).Level == 2, 10));
                Assert.Equal(2, account.Heroes[10001]);
                Assert.Equal(60, account.Gold);
                Assert.Equal(60, player.Gold);
                Assert.Equal(0, account.HeroParts[10001]);
                // Level 3 costs 200 gold and 10 parts, as the window now shows.
                Assert.Equal(200, window.UpgradePrice);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheHeroWindowOfTheChosenHeroAtTheTopLevelShowsNoUpgrade()
        {
            try
            {
                // Hero 10001, the one the basement starts with, at level 10, the top (GameConfig.ConfigInt02).
                PlayerData player = GameSceneSetup.SignedIn();
                GuestAccount.Account.Heroes[10001] = GameConfig.ConfigInt02;
                player.RequestUserInfo();
                Assert.True(Engine.RunUntil(() => player.IsAllDataLoaded(), 30));
                Basement(player);

                SelectHeroWindow window = TapHero(10001);
                Assert.True(window.transform.Find("Panel/RightPanel/SelectButton").gameObject.activeSelf);
                Assert.False(window.transform.Find("Panel/LeftPanel/UpgradeButton").gameObject.activeSelf);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void AHeroUnlockTakesItsPriceFromTheHeroTable()
        {
            try
            {
                PlayerData player = GameSceneSetup.SignedIn();
                GameServer.Account account = GuestAccount.Account;

                // Hero 10007 is locked (level 0) and unlocks for 60 diamonds (heroes.json); the account has 100. The unlock
                // goes through the call that the hero window's Unlock makes (SelectHeroWindow.OnUnlockClicked).
                HeroData2 hero = player.FindHeroById(10007);
                Assert.Equal(0, hero.Level);
                Assert.Equal(60, hero.Experience);
                player.UpgradeHero(10007, null);
                Assert.True(Engine.RunUntil(() => player.FindHeroById(10007).Level == 1, 10));
                Assert.Equal(40, player.Diamond);
                Assert.Equal(40, account.Diamond);
                Assert.Equal(1, account.Heroes[10007]);

                // Hero 10003 unlocks with honor 12, which the account has not claimed: refused.
                bool unlocked = false;
                player.UpgradeHero(10003, () => unlocked = true);
                Engine.RunFrames(3);
                Assert.False(unlocked);
                Assert.False(account.Heroes.ContainsKey(10003));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheTestCheckRefusesTheStartAndAnyTypedCode()
        {
            try
            {
                GameSceneSetup.SignedIn();
                Engine.RegisterScene("StartScene", Program.BuildStartScene);
                SceneManager.LoadScene("StartScene");
                Launcher launcher = null;
                Assert.True(Engine.RunUntil(() => (launcher = Object.FindObjectOfType<Launcher>()) != null
                                                  && launcher.transform.Find("Panel/HonrizontalLayout/StartButton").gameObject.activeSelf, 60));
                GameObject panel = launcher.transform.Find("Panel/InputCodePanel").gameObject;

                // Start: the test has ended, the code panel asks for a code; each typed code is refused the same way.
                Tap(launcher.transform, "Panel/HonrizontalLayout/StartButton");
                Assert.True(Engine.RunUntil(() => panel.activeSelf, 10));
                foreach (string code in new[] { "A1B2C3", "" })
                {
                    launcher.transform.Find("Panel/InputCodePanel/InputField").GetComponent<InputField>().text = code;
                    Tap(launcher.transform, "Panel/InputCodePanel/ConfirmButton");
                    Assert.False(panel.activeSelf);
                    Assert.True(Engine.RunUntil(() => panel.activeSelf, 10));
                }
                Engine.RunFrames(30);
                Assert.Equal("StartScene", SceneManager.GetActiveScene().name);
                Assert.Equal("", PlayerPrefs.GetString("TestCode", ""));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void CreepsKilledInARunReachTheCollectionOnceTheHeroTakesThePortal()
        {
            try
            {
                // A new run: the hero walks into the Normal room, where the waiting wave wakes, and kills each wave.
                GameSceneSetup.NewRun();
                MapLayout maps = MapSystem.Instance2.Maps;
                int roomIndex = Enumerable.Range(0, maps.RoomCount).First(i => maps.GetRoom(i).Kind == MapCellType.Normal);
                Room room = maps.GetRoom(roomIndex);
                UnitController hero = GameController.Instance.HeroEntity.GetController();
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
                hero.transform.position = room.WorldBounds.center;
                Assert.True(Engine.RunUntil(() => maps.CurrentRoomIndex == roomIndex, 60));
                for (int wave = 1; wave <= room.EnemyCount; wave++)
                {
                    Assert.True(Engine.RunUntil(() => room.Units.All(u => u.gameObject.activeSelf), 600));
                    foreach (UnitController creep in room.Units.ToList())
                        creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                }
                int killed = (int)ModuleLocator.Get<GameStatistics>().GetStat(StatType2.CreepKilledThisJourney);

                // The portal to the next chapter sends the run's kills: the account's creep records hold them.
                GameController.Instance.GotoNextChapter(Direction2.Bottom, -1);
                Engine.RunFrames(5);
                Assert.True(killed > 0);
                Assert.Equal(killed, GuestAccount.Account.Monsters.Values.Sum(record => record[0]));
                Assert.All(GuestAccount.Account.Monsters.Keys, id => Assert.Contains(id, new[] { 1001, 1002 }));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The player taps a hero's figure in the basement: its selection window.</summary>
        private static SelectHeroWindow TapHero(int id)
        {
            BasementTests.TapFigure(id);
            return (SelectHeroWindow)Singleton<WindowManager>.Instance.CurrentWindow;
        }

        /// <summary>Back in the Game scene with no run in progress: the basement.</summary>
        private static void Basement(PlayerData player)
        {
            player.UpdateTaskProgress(1, 1);
            Engine.RunUntil(() => player.HasFirstAchievementProgress(), 30);
            ModuleLocator.Get<GameSessionManager>().IsSessionBusy = false;
            SceneManager.LoadScene("Game");
            Assert.True(Engine.RunUntil(() => BasementController.Instance != null && MapSystem.Instance2.Maps.RoomConfigs?.Count == 1, 60));
            Engine.RunFrames(5);
        }

        /// <summary>
        /// The next start on the same save folder: the start's scenes from Loading, a server stand-in that reads the
        /// accounts back from its file, and the title's sign-in with the session the last start saved.
        /// </summary>
        internal static PlayerData NextStart()
        {
            string saves = Application.persistentDataPath;
            GameSceneSetup.End();
            EngineSetup.Fresh();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
            typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            EngineSetup.UnregisterGameModules();
            GameServer.Current = new GameServer();
            Engine.RegisterScene("Loading", Program.BuildFirstScene);
            Engine.RegisterScene("StartScene", Program.BuildStartScene);
            Engine.RegisterScene("Game", GameScene.Build);
            SceneManager.LoadScene("Loading");
            Assert.True(Engine.RunUntil(() => ModuleLocator.Get<LoginManager>() is LoginManager login && login.IsLoggedIn
                                              && ModuleLocator.Get<PlayerData>().IsAllDataLoaded(), 180));
            return ModuleLocator.Get<PlayerData>();
        }

        private static void Tap(Transform root, string path) => root.Find(path).GetComponent<Button>().onClick.Invoke();
    }
}
