using System;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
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
        public void AnHonorEarnedInARunAndClaimedInTheHonorWindowOpensTheForgeOnTheNextStart()
        {
            try
            {
                // A run started at the server (as the game-over window's Again starts one) and lost in chapter 1-0: its
                // stage wins the medals of honor 2's count (five a stage here).
                PlayerData player = GameSceneSetup.SignedIn();
                GameServer.Current.MedalsPerStage = 5;
                GameSessionManager session = ModuleLocator.Get<GameSessionManager>();
                player.UpdateTaskProgress(1, 1);
                player.ExtraCounter = 1;   // hero 1, the hero of the last run
                session.StartNewGame(() => { session.IsSessionBusy = true; SceneManager.LoadScene("Game"); });
                Assert.True(Engine.RunUntil(() => session.Archive.ChapterUpper == 1 && session.ArchiveId != 0, 300));
                int won = -1;
                session.EndGame(false, (medal, coins, gold, doubled) => won = medal);
                Assert.True(Engine.RunUntil(() => won >= 0, 10));
                Assert.Equal(5, won);
                Assert.Equal(5, player.Medal);

                // Honor 1 (no medals needed: 100 gold) is claimed; honor 3 needs ten medals and is refused at the server.
                player.ReceiveHonorReward(ConfigManager.Instance.GetRongYaoConfig(1), null);
                Assert.True(Engine.RunUntil(() => player.HasMedal(1), 10));
                player.ReceiveHonorReward(ConfigManager.Instance.GetRongYaoConfig(3), null);
                Engine.RunFrames(3);
                Assert.False(player.HasMedal(3));

                // The basement's honor window: the player taps honor 2 (the forge).
                Basement(player);
                GameUI.Instance.OnClickRongYao();
                Engine.Step();
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Scroll View/Viewport/Content/Right/list/Item2/bn");
                Assert.True(Engine.RunUntil(() => player.HasMedal(2), 10));
                Assert.Equal(new[] { 1, 2 }, GameServer.Current.FindAccount(LoginManager.Session).Honors);

                // The next start: the server reads its accounts back, the title signs in with the saved session, and
                // the hero picked in the basement walks onto the forge, which opens.
                player = NextStart();
                Assert.True(player.IsMedalTwoAwarded());
                Assert.Equal(5, player.Medal);
                Assert.Equal(1100, player.Gold);
                Basement(player);
                BasementController.Instance.transform.Find("Hero/Hero1").GetComponent<SelectHero>().TapHero();
                Engine.Step();
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/RightPanel/SelectButton");
                Engine.RunFrames(5);
                BasementController.Instance.transform.Find("Interactable/Forge").GetComponent<BasementProp>().OnPickUp(GameController.Instance.HeroEntity.GetController());
                Engine.Step();
                Assert.Equal(WindowId.Forge, Singleton<WindowManager>.Instance.CurrentWindow.WindowType);
            }
            finally
            {
                GameSceneSetup.End();
            }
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
        private static PlayerData NextStart()
        {
            string saves = Application.persistentDataPath;
            GameSceneSetup.End();
            P3Setup.Fresh();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
            typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            P3Setup.UnregisterGameModules();
            GameServer.Current = new GameServer();
            Engine.RegisterScene("Loading", Program.BuildFirstScene);
            Engine.RegisterScene("StartScene", Program.BuildStartScene);
            Engine.RegisterScene("Game", GameScene.Build);
            GameScene.RegisterPrefabs();
            SceneManager.LoadScene("Loading");
            Assert.True(Engine.RunUntil(() => ModuleLocator.Get<LoginManager>() is LoginManager login && login.IsLoggedIn
                                              && ModuleLocator.Get<PlayerData>().IsAllDataLoaded(), 180));
            return ModuleLocator.Get<PlayerData>();
        }

        private static void Tap(Transform root, string path) => root.Find(path).GetComponent<Button>().onClick.Invoke();
    }
}
