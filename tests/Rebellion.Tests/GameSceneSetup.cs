using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rebellion.Tests
{
    /// <summary>
    /// The start's scenes with the example's Game scene: a fresh engine, the server stand-in on this
    /// machine, the Loading scene (GameManager, tables, bundles) and a signed-in guest.
    /// </summary>
    internal static class GameSceneSetup
    {
        /// <summary>Runs the start to a signed-in guest whose account is loaded; the Game scene is registered, not loaded.</summary>
        public static PlayerData SignedIn()
        {
            EngineSetup.Fresh();
            RefreshPools();
            // Dialogs of earlier scenes, which the engine reset destroyed without their OnDestroy, leave DialogManager's list.
            ((System.Collections.Generic.List<GameDialogBase>)typeof(DialogManager).GetField("dialogBases", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Singleton<DialogManager>.Instance)).RemoveAll(dialog => dialog == null);
            typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The SoundManager outlives the engine reset; its seed timer draws from Random, so each run starts with a new one.
            typeof(Singleton<SoundManager>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            EngineSetup.UnregisterGameModules();
            GameServer.Current = new GameServer();
            HttpClient.Instance.SetUrl("http://localhost/api");
            Engine.RegisterScene("Loading", Program.BuildFirstScene);
            Engine.RegisterScene("StartScene", () => { });
            Engine.RegisterScene("Game", GameScene.Build);
            SceneManager.LoadScene("Loading");
            Engine.RunUntil(() => SceneManager.GetActiveScene().name == "StartScene", 120);
            bool? signedIn = null;
            ModuleLocator.Get<LoginManager>().LoginAsGuest(ok => signedIn = ok);
            PlayerData player = ModuleLocator.Get<PlayerData>();
            Engine.RunUntil(() => signedIn == true && player.IsAllDataLoaded(), 60);
            return player;
        }

        /// <summary>
        /// A new run as a player reaches it (the guide done, hero 10001 played, Again tapped): loads Game and returns
        /// once GameController.HeroEntity is set and MapSystem has built chapter 1-0. tables, when given, runs once the tables are read.
        /// </summary>
        public static void NewRun(System.Action tables = null)
        {
            PlayerData player = SignedIn();
            tables?.Invoke();
            player.UpdateTaskProgress(1, 1);
            Engine.RunUntil(() => player.HasFirstAchievementProgress(), 30);
            player.ExtraCounter = 10001;
            ModuleLocator.Get<GameSessionManager>().IsSessionBusy = true;
            SceneManager.LoadScene("Game");
            Engine.RunUntil(() => GameController.Instance != null && GameController.Instance.HeroEntity != null
                                  && MapSystem.Instance2.ChapterIndex == 1 && MapSystem.Instance2.Maps.RoomCount > 0, 180);
        }

        /// <summary>
        /// The pools outlive an engine reset, and the reset destroys the prefabs they copy: each such pool takes its
        /// prefab again from src/Resources.
        /// </summary>
        public static void RefreshPools()
        {
            var bins = (System.Collections.Generic.Dictionary<string, TrashManRecycleBin>)typeof(TrashMan)
                .GetField("binsByName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (TrashManRecycleBin bin in bins.Values)
                if (bin.prefab == null) bin.prefab = Resources.Load<GameObject>(bin.name);
        }

        /// <summary>
        /// Lets go of the start's database and clears the engine. The database is not disposed: the run's background
        /// saves (GameStatistics.SaveAsync, ProgressStore.StartBackgroundSave: threads nobody joins) may still write to it.
        /// </summary>
        public static void End()
        {
            ModuleLocator.Unregister<LocalDatabase>();
            Engine.Reset();
        }
    }
}
