/*
 * Boots the game from an empty persistent-data folder and the repository's Resources folder,
 * through a start scene whose Loader and ConfigManager bring GameManager to the GAME_INIT_FINISH
 * event within 600 frames. It then checks the init and loaded flags, the data file written into
 * the new folder, and the two modules the start registers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rebellion;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void GameManager_starts_from_a_clean_data_folder_to_GAME_INIT_FINISH()
        {
            // A new folder for each run, so the data file checked below can only come from this
            // start.
            string dir = Path.Combine(Path.GetTempPath(), "rebellion-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataFolder());
            Engine.Reset();
            // A clean start: no profile loaded from an earlier test's database.
            typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // With the game modules gone, the NotNull checks below pass only if the start
            // registers them again.
            EngineSetup.UnregisterGameModules();
            bool finished = false;
            // Kept in a variable so the finally block removes the same delegate it added.
            LoadCallback onFinish = () => finished = true;
            EventBus.AddListener("GAME_INIT_FINISH", onFinish);
            try
            {
                // The first scene's Loader starts GameManager; the scene's ConfigManager loads the tables.
                Engine.RegisterScene("StartScene", () =>
                {
                    new GameObject("Loader").AddComponent<Loader>();
                    new GameObject("ConfigManager").AddComponent<ConfigManager>();
                });
                SceneManager.LoadScene("StartScene");

                Assert.True(Engine.RunUntil(() => finished, 600));
                Assert.True(GameManager.Instance.IsInitFinished);
                Assert.True(ConfigManager.Instance.IsLoaded);
                Assert.True(File.Exists(Path.Combine(dir, "data")));
                Assert.NotNull(ModuleLocator.Get<LocalDatabase>());
                Assert.NotNull(ModuleLocator.Get<ProgressStore>());
            }
            finally
            {
                EventBus.RemoveListener("GAME_INIT_FINISH", onFinish);
                // The database the start registered is taken out, so it does not stay in the
                // locator after this test.
                ModuleLocator.Unregister<LocalDatabase>();
                Engine.Reset();
            }
        }

        /// <summary>
        /// CallerFilePath gives this source file's path, so the test folder's parent's parent is
        /// the repository root: tests/Rebellion.Tests/StartTests.cs leads to src/Resources.
        /// </summary>
        static string DataFolder([CallerFilePath] string callerPath = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(callerPath), "..", "..", "src", "Resources"));
    }
}
