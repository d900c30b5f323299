using System;
using System.IO;
using System.Runtime.CompilerServices;
using Rebellion;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>
    /// Fresh engine state for the framework tests: the repository's data folder, a new persistent
    /// data folder and a reset engine.
    /// </summary>
    internal static class EngineSetup
    {
        public static string Fresh([CallerFilePath] string callerPath = "")
        {
            string resources = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(callerPath), "..", "..", "src", "Resources"));
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", resources);
            string persistent = Path.Combine(Path.GetTempPath(), "RebellionTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(persistent);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistent);
            Engine.Reset();
            return persistent;
        }

        /// <summary>The modules GameManager registers, so that a new start registers them again.</summary>
        public static void UnregisterGameModules()
        {
            ModuleLocator.Unregister<LocalDatabase>();
            ModuleLocator.Unregister<GameSettings>();
            ModuleLocator.Unregister<ResourceManager>();
            ModuleLocator.Unregister<AnalyticsInitializer>();
            ModuleLocator.Unregister<LoginManager>();
            ModuleLocator.Unregister<ChallengeClient>();
            ModuleLocator.Unregister<GameSessionManager>();
            ModuleLocator.Unregister<PlayerData>();
            ModuleLocator.Unregister<ShopManager2>();
            ModuleLocator.Unregister<GameStatistics>();
            ModuleLocator.Unregister<CollectionManager>();
            ModuleLocator.Unregister<ProgressStore>();
        }
    }
}
