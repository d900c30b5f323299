using System;
using System.IO;
using System.Reflection;
using System.Threading;
using GameServerStandIn;
using Promises;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Faults met on the jobs' paths, each through the game's code as the start joins it.
    /// </summary>
    [Collection("Engine")]
    public class FaultTests
    {
        /// <summary>
        /// Upgrading a pet in the basement: the price charged must equal the price the window
        /// showed, on both the client's and the server's account.
        /// </summary>
        [Fact]
        public void APetUpgradeInTheBasementIsPaidFromTheAccountsGold()
        {
            try
            {
                // The start's scenes to the basement with hero 1 picked, as MetaWindowTests goes there; earlier runs left
                // honor 8 (the pet props' lock) and pet 3001 on the account.
                GameServer.Account account = null;
                // The callback gets the server's account before sign-in loads it; the test keeps
                // it so the server-side gold can be compared after the upgrade.
                PlayerData player = MetaWindowTests.Basement(a => { account = a; a.Honors.Add(8); a.Pets[3001] = 1; a.SelectedPet = 3001; });

                // The hero picks up the pet upgrade prop and taps Upgrade: 1000 gold pays the level at the price shown.
                BasementController.Instance.transform.Find("Interactable/PetUpgrade").GetComponent<BasementProp>().OnPickUp(GameController.Instance.HeroEntity.GetController());
                Engine.RunFrames(30);
                var window = (PetUpgradeUI)Singleton<WindowManager>.Instance.CurrentWindow;
                // The price is read before the tap, so the expected balance follows from it: a
                // shown price of 300 leaves 1000 - 300 = 700 gold.
                int shown = window.UpgradePrice;
                window.transform.Find("UpgradeButton").GetComponent<Button>().onClick.Invoke();
                // RunUntil returns false if the pet has not reached level 2 within 30 frames,
                // which fails the test instead of letting it hang.
                Assert.True(Engine.RunUntil(() => player.FindPetById(3001).Level == 2, 30));
                // The tuples compare the client's gold with 1000 minus the price, and the server
                // account's gold with the client's gold, in a single assert.
                Assert.Equal((1000 - shown, account.Gold), (player.Gold, player.Gold));
            }
            finally
            {
                // This runs even when an assert fails, so the next test does not inherit this
                // run's database registration or scene.
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// With two lives, a death leaves one and opens Respawn. With one life, no life is left and
        /// GameOver opens.
        /// </summary>
        [Theory]
        [InlineData(2, WindowId.Respawn)]
        [InlineData(1, WindowId.GameOver)]
        public void TheHerosDeathOpensRespawnWithALifeLeftAndGameOverWithNone(int lives, WindowId window)
        {
            try
            {
                GameSceneSetup.NewRun();
                GameController.Instance.RemainingLife = lives;
                // He stands in the Normal room once its doors open, and its creeps' swings kill him.
                var maps = MapSystem.Instance2.Maps;
                // Waits up to 300 frames. Until the minimap shows, the hero is not moved.
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
                // The hero is placed 3 units left of the centre of the first room whose kind is
                // Normal, within reach of its creeps.
                GameController.Instance.HeroEntity.GetController().transform.position =
                    maps.GetRoom(maps.RoomConfigs.FindIndex(r => r.Kind == MapCellType.Normal)).WorldBounds.center + new Vector2(-3, 0);
                // The second "open" uses Unity's bool conversion, which is false for a destroyed
                // window, so a window already torn down does not end the wait.
                Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is WindowBase open && open && open.WindowType == window, 1800));
                // The extra frames let the window finish opening before its state is read.
                Engine.RunFrames(5);
                if (window == WindowId.GameOver)
                    Assert.Equal(1, ((GameOverUI)Singleton<WindowManager>.Instance.CurrentWindow).HeroLevel);
                else
                    Assert.Equal(0f, Time.timeScale);
            }
            finally
            {
                // Time.timeScale is static, and the Respawn case leaves it at 0. Restoring it here
                // keeps later tests from running frozen.
                Time.timeScale = 1f;
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// The daily challenge prop's window opens, and yesterday's rank award opens OpenBox over it; the box is closed
        /// before the HUD has slid away. The hide's end releases the window that the prop opened, which then closes.
        /// </summary>
        [Fact]
        public void APropsWindowClosesAfterAWindowOverItClosedDuringTheHudsHide()
        {
            try
            {
                MetaWindowTests.Basement(a =>
                {
                    // The medal count taken from the level-10 config entry, together with honors 1
                    // to 10, sets the account up for the rank award.
                    a.Medal = ConfigManager.Instance.GetRongYaoConfig(10).Count;
                    a.Honors.AddRange(System.Linq.Enumerable.Range(1, 10));
                    // Challenge days are keyed by ChallengeClient.FormatDate of the UTC date.
                    // Today's entry has score 1 and yesterday's has score 3.
                    a.ChallengeDays[ChallengeClient.FormatDate(DateTime.UtcNow)] = new GameServer.ChallengeDay { Score = 1, Runs = 1 };
                    a.ChallengeDays[ChallengeClient.FormatDate(DateTime.UtcNow.AddDays(-1))] = new GameServer.ChallengeDay { Score = 3, Runs = 1 };
                });
                BasementController.Instance.transform.Find("Interactable/DailyChallenge").GetComponent<BasementProp>().OnPickUp(GameController.Instance.HeroEntity.GetController());
                // Three frames are enough for OpenBox to be on top, and the box is closed while
                // the HUD is still hiding.
                Engine.RunFrames(3);
                WindowBase box = Singleton<WindowManager>.Instance.CurrentWindow;
                Assert.Equal(WindowId.OpenBox, box.WindowType);
                box.transform.Find("CloseButton").GetComponent<Button>().onClick.Invoke();
                // Thirty frames let the HUD's hide finish, which releases the daily challenge
                // window.
                Engine.RunFrames(30);

                var daily = UnityEngine.Object.FindObjectOfType<DailyChallengeUI>();
                daily.transform.Find("CloseButton").GetComponent<Button>().onClick.Invoke();
                Engine.RunFrames(5);
                // Assert.True with Unity's overloaded == is needed here, because a destroyed
                // object compares equal to null while its C# reference is still set.
                Assert.True(daily == null);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// Fractional numbers in an AI file must be read as floats for the state's runtime and the
        /// transition weights.
        /// </summary>
        [Fact]
        public void ACreepsAiWithFractionalNumbersIsBuilt()
        {
            try
            {
                GameSceneSetup.NewRun();
                UnitController creep = UnitSpawnMgr.Instance.SpawnCreep(1001, MapSystem.Instance2.Maps.GetRoom(1).WorldBounds.center, 0);
                var brain = creep.GetComponent<AiBrain>();
                // An AI file with fractions where the state's time, a weight and the intervals are read.
                brain.Text = new TextAsset(@"{ ""interval"": 0.25, ""states"": [
                    { ""name"": ""Search"", ""runtime"": 0.5, ""actions"": [ { ""name"": ""SearchTarget"", ""interval"": 0.5 } ],
                      ""transitinos"": [ { ""nexts"": { ""Search"": 0.5, ""Attack"": 1.5 } } ] },
                    { ""name"": ""Attack"", ""actions"": [ { ""name"": ""Idle"" } ], ""transitinos"": [ { ""next"": ""Search"" } ] } ] }");
                // ClearAI followed by Init builds the brain again from the JSON assigned to Text.
                brain.ClearAI();
                brain.Init(creep.Data);

                Assert.Equal(0.5f, brain.States[0].Duration);
                // The weights come out in the file's order, Search then Attack, as 0.5 and 1.5.
                Assert.Equal(new[] { 0.5f, 1.5f }, ((Geometry.PrabilityTransition)brain.States[0].Transitions[0]).prabilities);
                Engine.RunFrames(5);
                // After five frames the brain is still in its first state, Search.
                Assert.Same(brain.States[0], brain.Context.CurrentState);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// Statistics and profile writes made before a restart must be read back after it.
        /// </summary>
        [Fact]
        public void TheLastSavedStatsAndProfileAreReadAfterARestart()
        {
            EngineSetup.Fresh();
            try
            {
                Start();
                var stats = ModuleLocator.Get<GameStatistics>();
                // Invoking SaveWorker directly saves synchronously on the test thread, so each
                // save is finished before the next step.
                MethodInfo saveWorker = typeof(GameStatistics).GetMethod("SaveWorker", BindingFlags.NonPublic | BindingFlags.Instance);
                // Two deaths, each saved as HeroCmp.OnDead saves it, each after a weapon picked up (HeroWeaponCmp.PickupWeapon);
                // two rewards, each saved as GameController saves one.
                for (int death = 0; death < 2; death++)
                {
                    // Each pass adds 1 to weapon 12000 and 1 to the death count, saves, then adds
                    // 30 currency and saves the profile. Two passes give 2, 2 and 60.
                    stats.IncrementWeaponStat(12000, 1);
                    stats.IncrementStat(StatType2.HeroDeathTimes, 1);
                    saveWorker.Invoke(stats, null);
                    PlayerProfile.Instance.Currency += 30;
                    PlayerProfile.Instance.Save();
                }
                // The id is kept to show that the restart loads the same profile and does not
                // create a new one.
                int id = PlayerProfile.Instance.Id;
                // The database is closed before the restart opens the save folder again.
                ModuleLocator.Get<LocalDatabase>().Dispose();

                // The next start on the same save folder.
                Engine.Reset();
                Start();
                Assert.Equal(2, ModuleLocator.Get<GameStatistics>().GetStat(StatType2.HeroDeathTimes));
                Assert.Equal(2, ModuleLocator.Get<GameStatistics>().GetWeaponStat(12000));
                // The expected currency is 2 × 30 = 60.
                Assert.Equal((id, 60), (PlayerProfile.Instance.Id, PlayerProfile.Instance.Currency));
            }
            finally
            {
                // The null-conditional covers a failure that left no database registered.
                ModuleLocator.Get<LocalDatabase>()?.Dispose();
                EngineSetup.UnregisterGameModules();
                Engine.Reset();
            }
        }

        /// <summary>A coin picked up while the save thread writes the gold row (DataChanged follows each row's insert)
        /// is written by the next save.</summary>
        [Fact]
        public void AStatChangedWhileTheSaveWritesItIsWrittenByTheNextSave()
        {
            // A stat changed while a save is writing it must still reach disk through the
            // following save.
            EngineSetup.Fresh();
            try
            {
                Start();
                var stats = ModuleLocator.Get<GameStatistics>();
                MethodInfo saveWorker = typeof(GameStatistics).GetMethod("SaveWorker", BindingFlags.NonPublic | BindingFlags.Instance);
                stats.IncrementStat(StatType2.TotalGold, 1);
                Action coin = null;
                // The handler removes itself first, so it runs only on the first DataChanged. It
                // raises gold from 1 to 2 in the middle of the first save.
                coin = () => { ModuleLocator.Get<LocalDatabase>().DataChanged -= coin; stats.IncrementStat(StatType2.TotalGold, 1); };
                ModuleLocator.Get<LocalDatabase>().DataChanged += coin;
                saveWorker.Invoke(stats, null);
                // The second save has to write the value 2 that the handler set.
                saveWorker.Invoke(stats, null);
                ModuleLocator.Get<LocalDatabase>().Dispose();

                Engine.Reset();
                Start();
                // The expected 2 is the coin counted before the save plus the coin counted during
                // it.
                Assert.Equal(2, ModuleLocator.Get<GameStatistics>().GetStat(StatType2.TotalGold));
            }
            finally
            {
                ModuleLocator.Get<LocalDatabase>()?.Dispose();
                EngineSetup.UnregisterGameModules();
                Engine.Reset();
            }
        }

        /// <summary>A start: GameManager opens the save folder's database, loads the profile and registers the statistics.</summary>
        private static void Start()
        {
            // Clearing PlayerProfile's static instance makes ReloadGame load the profile from disk
            // instead of reusing the one in memory.
            typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Modules are unregistered so that ReloadGame registers new ones.
            EngineSetup.UnregisterGameModules();
            GameManager.Instance.ReloadGame();
        }

        /// <summary>
        /// Exceptions thrown in promise handlers reach the error log only when no Catch handles
        /// them.
        /// </summary>
        [Fact]
        public void AThrowInAPromiseHandlerThatNothingCatchesIsLogged()
        {
            EngineSetup.Fresh();
            // Console.Error is saved and restored in finally, because the redirect is
            // process-wide.
            TextWriter error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                var loaded = new Promise2<bool>();
                loaded.Then(ok => throw new InvalidOperationException("chapter fault"));
                // This handler's exception is handled by Catch, so it must not appear in the log.
                loaded.Then(ok => throw new InvalidOperationException("caught fault")).Catch(ex => { });
                loaded.Done(ok => throw new InvalidOperationException("done fault"));
                // Resolve runs all three handlers.
                loaded.Resolve(true);
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("[Exception] System.InvalidOperationException: chapter fault", log.ToString());
            Assert.Contains("[Exception] System.InvalidOperationException: done fault", log.ToString());
            Assert.DoesNotContain("caught fault", log.ToString());
        }

        /// <summary>
        /// A download that cannot connect reports UPDATE_FILE_ERROR with its target path and leaves
        /// no file at that path.
        /// </summary>
        [Fact]
        public void AFailedDownloadIsReportedToItsCaller()
        {
            string folder = EngineSetup.Fresh();
            var threads = new GameObject("GameStartupResCheck").AddComponent<ThreadManager>();
            var request = new EventRequest { EventName = "UPDATE_DOWNLOAD" };
            string path = Path.Combine(folder, "res", "map.bundle");
            // The two parameters are the source URL on this machine and the target file path.
            request.Parameters.AddRange(new object[] { "http://localhost:1/res/map.bundle", path });
            string reported = null;
            EventArgs args = null;
            threads.AddEvent(request, (name, e) => { reported = name; args = e; });
            // The loop steps the engine for at most 500 rounds of 10 ms, about 5 seconds, and
            // stops once the callback has run.
            for (int i = 0; i < 500 && reported == null; i++)
            {
                Engine.Step();
                Thread.Sleep(10);
            }
            Assert.Equal("UPDATE_FILE_ERROR", reported);
            Assert.Equal(path, ((FileCompleteEventArgs)args).FileName);
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// The position of a circle chained around a circle must stay within the sum and difference
        /// of the two radii from the start.
        /// </summary>
        [Fact]
        public void ACircleAroundChainStaysAtItsRadiiFromTheStart()
        {
            EngineSetup.Fresh();
            // TestMonoTranslation circles its start at radius 3, and a second circle of radius 1 around that point.
            var host = new GameObject("Orbit");
            host.transform.position = new Vector3(10f, 0f, 0f);
            host.AddComponent<TestMonoTranslation>();
            // The 360 frames are checked one by one.
            for (int frame = 0; frame < 360; frame++)
            {
                Engine.Step();
                // With radii 3 and 1, the distance must stay between 3 - 1 = 2 and 3 + 1 = 4. The
                // 1e-3 margin absorbs float rounding.
                Assert.InRange(Vector3.Distance(host.transform.position, new Vector3(10f, 0f, 0f)), 2f - 1e-3f, 4f + 1e-3f);
            }
        }

        /// <summary>
        /// Loading a chapter sets RoleData.Rid to the played hero.
        /// </summary>
        [Fact]
        public void AChapterLoadSetsThePlayedHeroAsTheRole()
        {
            // Rid is set to 0 first, so a value of 10001 afterwards can only come from the chapter
            // load.
            ConfigProxy.Instance.RoleData.Rid = 0;
            try
            {
                // A new run with hero 10001: GameController.LoadChapter(1, 0) has MapSystem build chapter 1-0.
                GameSceneSetup.NewRun();
                Assert.Equal(10001, ConfigProxy.Instance.RoleData.Rid);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }
    }
}
