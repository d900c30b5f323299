/*
 * Writes two rows and two settings into a database file, closes it, reopens the same file by name
 * and checks what came back, then empties the table. The unique folder set as
 * UNITY_PERSISTENT_DATA_PATH is where the file is expected to appear.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class LocalDatabaseTests
    {
        [Fact]
        public void RowsWrittenThroughTheDatabaseAreReadBackAfterReopening()
        {
            string folder = Path.Combine(Path.GetTempPath(), "RebellionLocalDatabaseTests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);

            var database = new LocalDatabase("game.db");
            int changes = 0;
            database.DataChanged += () => changes++;
            database.CreateTable<AchievementPlayerRecord>();
            database.Insert(new AchievementPlayerRecord { PlayerType = 1, PlayerTypeKey = "kills", Value = 7, IsIgnored = true });
            // Writes that pass false raise no DataChanged. Of the four writes, only the first
            // Insert and the first SetIntSetting count, which gives the 2 asserted after Dispose.
            database.Insert(new AchievementPlayerRecord { PlayerType = 2, PlayerTypeKey = "gold", Value = 3 }, false);
            database.SetIntSetting("tutorial", 1);
            database.SetIntSetting("tutorial", 0, false);
            database.Dispose();

            Assert.Equal(2, changes);
            Assert.True(File.Exists(Path.Combine(folder, "game.db")));

            var reopened = new LocalDatabase("game.db");
            var rows = reopened.GetTable<AchievementPlayerRecord>().OrderBy(r => r.PlayerType).ToList();
            Assert.Equal(new[] { "kills", "gold" }, rows.Select(r => r.PlayerTypeKey));
            Assert.Equal(7, rows[0].Value);
            // IsIgnored was written as true but is expected to be false after reopening, so that
            // field does not survive the file.
            Assert.False(rows[0].IsIgnored);

            reopened.DeleteAll<AchievementPlayerRecord>();
            Assert.Empty(reopened.GetTable<AchievementPlayerRecord>());
            reopened.Dispose();
        }
    }
}
