using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Spawning on a built chapter (1-0 of the data folder): the spawner plans the waves of each
    /// normal room from the chapter's monster tables, stands the first wave in the room next to
    /// the hero, sends the next wave when one is killed, and tells the scene when the room is clear.
    /// </summary>
    [Collection("Engine")]
    public class SpawnWaveTests
    {
        [Fact]
        public void WavesOfTheChaptersCreepsSpawnInTurnUntilTheRoomIsClear()
        {
            try
            {
                Room room = NewRunNormalRoom(out int roomIndex);
                var hero = GameController.Instance.HeroEntity.GetController();
                // The sword from the start room's chest in hand: its kills count for the weapon achievements too.
                hero.GetComponent<HeroWeaponCmp>().PickupWeapon(12000, 1, ItemQuality.white, new KVLib.KeyValue[3]);
                int cleared = 0;
                UnitSpawnMgr.Instance.CreepsCleared += () => cleared++;

                // One wave a planned group of the chapter's table; the first stands waiting in the
                // room, its AI off, and the room is locked.
                Assert.Equal(room.EnemyCount, room.Names.Length);
                Assert.All(room.Names, name => Assert.All(name.Split(','), group => Assert.Contains(group, new[] { "slime_pair", "slime_mix" })));
                Assert.Equal(1, room.UnitThreshold);
                Assert.Equal(room.GetSpawnList(0).Count, room.UnitCount);
                Assert.All(room.Units, creep => Assert.False(creep.GetComponent<AiBrain>().enabled));
                Assert.All(room.Units, creep => Assert.True(room.WorldBounds.Contains(creep.transform.position)));
                Assert.True(room.IsLocked);
                // Waiting creeps cannot be hurt from outside.
                var waiting = room.Units.First();
                waiting.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                Assert.Contains(waiting, room.Units);

                // The hero walks in once the start room's doors are open: the wave wakes.
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
                hero.transform.position = room.WorldBounds.center;
                Assert.True(Engine.RunUntil(() => MapSystem.Instance2.Maps.CurrentRoomIndex == roomIndex, 60));
                Assert.All(room.Units, creep => Assert.True(creep.GetComponent<AiBrain>().enabled));

                // Each wave killed brings the next (after its spawn effect); the last one clears
                // the room once, and the creeps' coins then fly to the hero.
                int coins = 0;
                for (int wave = 1; wave <= room.EnemyCount; wave++)
                {
                    Assert.Equal(wave, room.UnitThreshold);
                    Assert.Equal(room.GetSpawnList(wave - 1).Count, room.UnitCount);
                    Assert.True(Engine.RunUntil(() => room.Units.All(u => u.gameObject.activeSelf), 600));
                    Assert.Equal(0, cleared);
                    foreach (var creep in room.Units.ToList())
                    {
                        coins += creep.Data.FindComponent<GoldStat>().Value;
                        creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                    }
                }
                Assert.Equal(1, cleared);
                Assert.True(room.IsCleared());
                // The cleared room drops a weapon or an item ability (the route's DropItems for a map).
                Assert.Contains(MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>(),
                    d => d.Item.ItemType == Item.ItemKind.Weapon || d.Item.ItemType == Item.ItemKind.Ability);
                // It lays its supply, a pair of map_select_item (the hero takes one), at the room's two SupplyPoint markers.
                var supply = MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.ShiningItemPickupCmp>(true);
                Assert.Equal(2, supply.Length);
                Assert.All(supply, pickup => Assert.True(room.WorldBounds.Contains(pickup.transform.position)));
                Assert.True(Engine.RunUntil(() => hero.GetComponent<GoldCmp>().CurrentGold() == coins, 300));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// A room whose next wave does not wait for the last creep: an overlap room sends it once
        /// no more than its ratio of the wave is left (here half), an interval room after its
        /// seconds, whatever is left.
        /// </summary>
        [Theory]
        [InlineData(MapSpawnMode.Overlap, 0.5f)]
        [InlineData(MapSpawnMode.Interval, 1f)]
        public void TheNextWaveComesWhileTheLastStillStands(MapSpawnMode mode, float amount)
        {
            try
            {
                Room room = NewRunNormalRoom(out int roomIndex);
                var hero = GameController.Instance.HeroEntity.GetController();
                room.Timer = new SpacingRule(mode, amount);
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
                hero.transform.position = room.WorldBounds.center;
                Assert.True(Engine.RunUntil(() => MapSystem.Instance2.Maps.CurrentRoomIndex == roomIndex, 60));
                var first = room.Units.ToList();

                if (mode == MapSpawnMode.Overlap)
                {
                    // Killed one by one: the wave stays alone while more than half of it is left.
                    foreach (var creep in first)
                    {
                        creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                        int left = first.Count(c => room.Units.Contains(c));
                        Assert.Equal(left * 2 <= first.Count ? 2 : 1, room.UnitThreshold);
                        if (room.UnitThreshold == 2)
                            break;
                    }
                }
                else
                {
                    Engine.RunFrames(30);
                    Assert.Equal(1, room.UnitThreshold);
                    Assert.True(Engine.RunUntil(() => room.UnitThreshold == 2, 60));
                }
                int standing = first.Count(c => room.Units.Contains(c));
                Assert.True(standing >= 1);
                Assert.Equal(room.GetSpawnList(1).Count + standing, room.UnitCount);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>A new run (the chapter ready, waves planned, the hero in the start room next to the normal room): that room and its index.</summary>
        private static Room NewRunNormalRoom(out int roomIndex)
        {
            GameSceneSetup.NewRun();
            var maps = MapSystem.Instance2.Maps;
            roomIndex = Enumerable.Range(0, maps.RoomCount).First(i => maps.GetRoom(i).Kind == MapCellType.Normal);
            return maps.GetRoom(roomIndex);
        }
    }
}
