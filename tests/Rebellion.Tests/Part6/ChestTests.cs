using Rebellion.Item;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Chests: the type is drawn from the map's weights, the reward quality from the type's weights.
    /// </summary>
    public class ChestTests
    {
        private static ChestGenerator Generator()
        {
            return new ChestGenerator
            {
                Config = new ChestStruct
                {
                    chestTypeProbWithMaps = new[]
                    {
                        new ChestTypeProbWithMap
                        {
                            mapId = 2,
                            chestTypeProbs = new[]
                            {
                                new ChestTypeProbWithMap.ChestTypeProb { chestType = ChestType.silver, prob = 0f },
                                new ChestTypeProbWithMap.ChestTypeProb { chestType = ChestType.golden, prob = 1f },
                            }
                        }
                    },
                    itemQualityProbWithChestTypes = new[]
                    {
                        new ItemQualityProbWithChestType
                        {
                            chestType = ChestType.golden,
                            itemQualityProbs = new[]
                            {
                                new ItemQualityProbWithChestType.QualityProb { itemQuality = ItemQuality.blue, prob = 0f },
                                new ItemQualityProbWithChestType.QualityProb { itemQuality = ItemQuality.purple, prob = 1f },
                            }
                        }
                    }
                }
            };
        }

        [Fact]
        public void ChestOfAMapIsRolledAndOpenedByItsWeights()
        {
            var generator = Generator();
            var chest = ChestGenerator.RollChest(new MapDef { mapId = new[] { 2, 1 } }, generator, null);

            Assert.Equal(ChestType.golden, chest.ChestType);
            Assert.Equal(1, chest.Count);
            // Without requests the chest holds one weapon; the default weight is set under another
            // name and is read as Probability.
            Assert.Single(chest.Items);
            Assert.Equal(ItemKind.Weapon, chest.Items[0].ItemType);
            Assert.Equal(1f, chest.Items[0].Probability);

            var reward = ChestGenerator.RollChestReward(chest, generator);
            Assert.Equal(ItemQuality.purple, reward.Quality);
            Assert.Equal(1, reward.Count);
        }

        [Fact]
        public void UnknownMapGivesWoodenChestAndIncompleteConfigGivesNone()
        {
            var generator = Generator();
            var request = new[] { new ChestItemRequest { MNOJFMLMMEL = ItemKind.Ornament, FOHJDAKAJHJ = 0.5f } };
            var chest = ChestGenerator.RollChest(new MapDef { mapId = new[] { 9 } }, generator, request);
            Assert.Equal(ChestType.wooden, chest.ChestType);
            Assert.Equal(ItemKind.Ornament, chest.Items[0].ItemType);
            Assert.Equal(0.5f, chest.Items[0].Probability);

            Assert.Null(ChestGenerator.RollChest(new MapDef { mapId = new[] { 2 } }, new ChestGenerator { Config = new ChestStruct() }, null));
        }

        [Fact]
        public void GuideAndNoneChestsGiveGreenWithoutTables()
        {
            var empty = new ChestGenerator { Config = new ChestStruct() };
            var reward = ChestGenerator.RollChestReward(new ChestResult(ChestType.guide, 1, null), empty);
            Assert.Equal(ItemQuality.green, reward.Quality);

            // A type with no quality row keeps the default quality.
            var other = ChestGenerator.RollChestReward(new ChestResult(ChestType.devil, 1, null), Generator());
            Assert.Equal(ItemQuality.white, other.Quality);
        }
    }
}
