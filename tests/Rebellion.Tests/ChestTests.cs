using System.Linq;
using Rebellion.Item;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Chests: the type is drawn from the map's weights, the reward quality from the type's weights;
    /// a chest of item/ opens on its skeleton's "open" event and rolls its table.
    /// </summary>
    [Collection("Engine")]
    public class ChestTests
    {
        [Fact]
        public void AChestOpensOnItsEventAndShowsTheRewardItRolled()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                Vector3 start = hero.transform.position;
                foreach (ChestType type in new[] { ChestType.wooden, ChestType.golden })
                {
                    // Placed as MapSystem places a chest room's chest: a weapon asked for with certainty.
                    var chest = ConfigManager.Instance.GetChestObject(new ChestResult(type, 1, new[] { new ChestItemRequest { ItemKind = ItemKind.Weapon, Probability = 1f } }));
                    chest.transform.parent = MapSystem.Instance2.Maps.CurrentRoom.Tilemap.transform;
                    chest.transform.position = hero.transform.position + new Vector3(3f, 0f);
                    var spine = chest.GetComponent<Spine.Unity.SkeletonAnimation>();
                    var slot = chest.transform.Find("ItemRoot").GetChild(0).GetComponent<SpriteRenderer>();
                    var opened = new System.Collections.Generic.List<ChestController>();
                    chest.Unlocked += opened.Add;
                    Engine.Step();

                    // The hero walks up and presses the pick-up button: the chest plays its opening clip.
                    hero.GetComponent<Rigidbody2D>().position = chest.transform.position;
                    Engine.RunFrames(3);
                    hero.GetComponent<HeroInputCmp>().Pickup();
                    Assert.Equal("2", spine.AnimationState.GetCurrent(0).Animation.Name);
                    Assert.Null(slot.sprite);
                    Assert.Equal(0, chest.RemainingItems);

                    // Halfway through, its "open" event rolls the weapon, shown over the chest; at the clip's end it is unlocked.
                    Assert.True(Engine.RunUntil(() => chest.RemainingItems == 1, 60));
                    Assert.NotNull(slot.sprite);
                    Assert.Empty(opened);
                    Assert.True(Engine.RunUntil(() => opened.Count == 1, 60));
                    // The hero steps away.
                    hero.GetComponent<Rigidbody2D>().position = chest.transform.position + new Vector3(0f, 6f);
                    Engine.RunFrames(3);
                }
                Assert.Equal(2, ModuleLocator.Get<GameStatistics>().GetStat(StatType2.OpenedTreasureBox));

                // A trap chest (MapSystem makes one chest room's chest in five call creep 10081): its "open" event calls
                // the creep in its place, and the hero, let go of the chest, can fire again.
                var trap = ConfigManager.Instance.GetChestObject(new ChestResult(ChestType.wooden, 1, new[] { new ChestItemRequest { ItemKind = ItemKind.Weapon, Probability = 1f } }));
                trap.CreepSpawnId = 10081;
                trap.transform.parent = MapSystem.Instance2.Maps.CurrentRoom.Tilemap.transform;
                trap.transform.position = start + new Vector3(-3f, 0f);
                Engine.Step();
                hero.GetComponent<Rigidbody2D>().position = trap.transform.position;
                Engine.RunFrames(3);
                hero.GetComponent<HeroInputCmp>().Pickup();
                Assert.True(Engine.RunUntil(() => trap == null, 60));
                Assert.Contains(UnitSpawnMgr.Instance.CreepHolder.GetComponentsInChildren<UnitController>(), creep => creep.Data.Rank == 10081);
                Assert.Equal(HeroState.Normal, GameUI.Instance.State);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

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
            var request = new[] { new ChestItemRequest { RequestedKind = ItemKind.Ornament, RequestedWeight = 0.5f } };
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
