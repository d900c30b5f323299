/*
 * Runs the behaviour-tree example and the battle example on a reset engine; each must return 0,
 * and the battle's saved record must then match an exact string.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The two libraries inside src, run through their examples as a caller joins them.</summary>
    [Collection("Engine")]
    public class LibraryExampleTests
    {
        [Fact]
        public void TheGuardsTreeWaitsForItsPatrolUntilTheAlarmStopsIt()
        {
            Engine.Reset();
            Assert.Equal(0, TreeExample.Run());
        }

        [Fact]
        public void ABattleReplayedFromTheRecordItSavedEndsTheSame()
        {
            // A new folder for each run, set as the persistent data path before the reset, keeps a
            // record left by an earlier run from being read back.
            string folder = Path.Combine(Path.GetTempPath(), "rb-battle-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
            Engine.Reset();
            Assert.Equal(0, BattleExample.Run());
            Assert.Equal("0,CreateSoldiers$8,CreateSoldiers$20,CreateSoldiers$", Rebellion.Battle.SaveData.GetString("battleRecord"));
        }
    }
}
