using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>
    /// Fresh engine state for the meta and UI tests: a reset engine, a new persistent data folder
    /// and the repository's data folder.
    /// </summary>
    internal static class Part7Setup
    {
        public static void Fresh([CallerFilePath] string callerPath = "")
        {
            string resources = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(callerPath), "..", "..", "..", "src", "Resources"));
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", resources);
            string persistent = Path.Combine(Path.GetTempPath(), "RebellionPart7Tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistent);
            Engine.Reset();
        }
    }
}
