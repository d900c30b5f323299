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
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(callerPath), "..", "..", "src", "Resources"));
        }

        [Fact]
        public void QuestClearRollsTheChestOfItsMapAndShowsWhatItGives()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataFolder());
            var text = new GameObject("Text");
            text.AddComponent<UnityEngine.UI.Text>();
            var quest = new GameObject("QuestClear").AddComponent<QuestClear>();
            quest.ChestData = Resources.Load<TextAsset>("chest");
            quest.Text = text;
            Engine.Step();

            quest.OpenChest();

            // Map 3 draws silver, golden or devil; the reward quality comes from that chest's row
            // (a golden reward of the devil chest adds no line).
            string message = text.GetComponent<UnityEngine.UI.Text>().text;
            Assert.Matches("^从：1级(银箱|金箱|恶魔宝箱)中\n(获得：1级(绿|蓝|紫)色物品\n)?$", message);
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
