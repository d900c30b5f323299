using System;
using System.IO;
using System.Runtime.CompilerServices;
using LitJson;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The chest tables of the data folder, read as ConfigManager reads them (Resources text,
    /// LitJson), give the chest generator a complete config.
    /// </summary>
    [Collection("Engine")]
    public class ChestTableTests
    {
        private static string DataFolder([CallerFilePath] string callerPath = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(callerPath), "..", "..", "..", "src", "Resources"));
        }

        [Theory]
        [InlineData("chest")]
        [InlineData("betterchest")]
        public void ChestTableRollsAChestOfItsMapAndOpensIt(string table)
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataFolder());
            var text = Resources.Load<TextAsset>(table).text;
            var generator = new ChestGenerator { Config = JsonMapper.ToObject<ChestStruct>(text) };

            var chest = ChestGenerator.RollChest(new MapDef { mapId = new[] { 1, 1 } }, generator, null);
            Assert.NotNull(chest);
            Assert.Contains(chest.ChestType, new[] { ChestType.wooden, ChestType.silver, ChestType.golden });

            var reward = ChestGenerator.RollChestReward(chest, generator);
            Assert.Contains(reward.Quality, Array.ConvertAll(
                Array.Find(generator.Config.itemQualityProbWithChestTypes, e => e.chestType == chest.ChestType).itemQualityProbs,
                q => q.itemQuality));
        }
    }
}
