using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// A creep killed by the hero drops what the spawner gave it (coins, ammo, soul pieces, a
    /// flask), which the hero picks up, and in the hero's room one of the route's monster drops,
    /// drawn by their chances.
    /// </summary>
    [Collection("Engine")]
    public class CreepDropTests
    {
        [Fact]
        public void AKilledCreepsCoinsFlyToTheHeroWhoPicksThemUp()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                var gold = hero.GetComponent<GoldCmp>();
                int before = gold.CurrentGold();

                // As the bandit's fight spawns its creep: 10 gold on it, in the hero's room.
                var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + new Vector3(2f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex);
                creep.Data.AddComponent(new GoldStat(10));
                creep.UpdateProperty(StatType.Gold);
                creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));

                Assert.True(Engine.RunUntil(() => gold.CurrentGold() == before + 10, 120));
                // Picked coins go back to their pool.
                Assert.Empty(MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.AutoPickupCmp>());
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void AmmoSoulPiecesAndAFlaskDropAsTheCreepCarriesThemAndAreWalkedOver()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                var weapons = hero.GetComponent<HeroWeaponCmp>();
                weapons.PickupWeapon(11001, 1, ItemQuality.white, new KVLib.KeyValue[3]);
                var rifle = (Item.GunItem)weapons.GetWeapon(0);
                rifle.Ammo = 0;
                var health = hero.Data.FindComponent<Health2>();
                health.Current = 1;
                var souls = hero.Data.FindComponent<NotifyingStat2>();
                int soulsBefore = souls.Value;
                Transform drops = MapSystem.Instance2.DropItemManager.DropRoot;
                int before = drops.GetComponentsInChildren<Rebellion.DropItem.AutoPickupCmp>().Length;

                // What the spawner may give a creep: ammo (one drop a point), soul pieces, and
                // the flask choice (big flask, 4 health).
                var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + new Vector3(2f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex);
                creep.Data.AddComponent(new AmmoStat(2));
                creep.UpdateProperty(StatType.Ammo);
                creep.Data.AddComponent(new NotifyingStat2(1));
                creep.UpdateProperty(StatType.SoulPiece);
                creep.Data.AddComponent(new IntValueHolder(1));
                creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                var dropped = drops.GetComponentsInChildren<Rebellion.DropItem.AutoPickupCmp>();
                Assert.Equal(before + 4, dropped.Length);

                // Landed, each flies to the hero who walks over it.
                Engine.RunFrames(120);
                foreach (var drop in dropped)
                {
                    hero.GetComponent<Rigidbody2D>().position = drop.transform.position;
                    Engine.RunFrames(3);
                }
                Assert.True(Engine.RunUntil(() => souls.Value == soulsBefore + 1 && rifle.Ammo == 1 && health.Current == 5, 120));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>A room whose flask roll picks the first flask (small, 2 health) gives it to one creep of its waves, who drops it.</summary>
        [Fact]
        public void TheFirstFlaskOfARoomsRollDropsFromOneOfItsCreeps()
        {
            try
            {
                GameSceneSetup.NewRun(() =>
                {
                    var roll = ConfigManager.Instance.LifeFlaskDrops.Find(1, 0, MonsterType.Normal);
                    roll.LifeFlask1 = 1f;
                    roll.LifeFlask2 = roll.None = 0f;
                });
                var hero = GameController.Instance.HeroEntity.GetController();
                var maps = MapSystem.Instance2.Maps;
                int roomIndex = System.Linq.Enumerable.First(System.Linq.Enumerable.Range(0, maps.RoomCount), i => maps.GetRoom(i).Kind == MapCellType.Normal);
                Room room = maps.GetRoom(roomIndex);
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
                hero.transform.position = room.WorldBounds.center;
                Assert.True(Engine.RunUntil(() => maps.CurrentRoomIndex == roomIndex, 60));

                // Killed one by one, each creep's drops are counted before any is picked up (the clear's supply is not a creep's).
                int flasks = 0;
                System.Func<int> lying = () => System.Linq.Enumerable.Count(MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.AutoPickupCmp>(),
                    d => d.GetComponent<Rebellion.DropItem.DropItemCmp>().Item is { ItemType: Item.ItemKind.LifeFlask, Id: 0 });
                for (int wave = 1; wave <= room.EnemyCount; wave++)
                {
                    Assert.True(Engine.RunUntil(() => System.Linq.Enumerable.All(room.Units, u => u.gameObject.activeSelf), 600));
                    foreach (var creep in System.Linq.Enumerable.ToList(room.Units))
                    {
                        int before = lying();
                        creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                        flasks += lying() - before;
                    }
                }
                Assert.Equal(1, flasks);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The hero's starting pistol (heroes.json Weapon) is not the default gun that an ammo pick-up puts
        /// away: after the pick-up the pistol is still in hand, and the next kill reads it.</summary>
        [Fact]
        public void AnAmmoPickUpLeavesTheStartingPistolInHand()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                var weapons = hero.GetComponent<HeroWeaponCmp>();
                Transform drops = MapSystem.Instance2.DropItemManager.DropRoot;
                var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + new Vector3(2f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex);
                creep.Data.AddComponent(new AmmoStat(1));
                creep.UpdateProperty(StatType.Ammo);
                creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                var dropped = drops.GetComponentsInChildren<Rebellion.DropItem.AutoPickupCmp>();

                Engine.RunFrames(120);
                foreach (var drop in dropped)
                    hero.GetComponent<Rigidbody2D>().position = drop.transform.position;
                Assert.True(Engine.RunUntil(() => drops.GetComponentsInChildren<Rebellion.DropItem.AutoPickupCmp>().Length == 0, 120));
                Assert.Equal(11002, weapons.GetWeapon(0)?.Id);

                var next = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + new Vector3(2f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex);
                next.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                Assert.Equal(2, ModuleLocator.Get<GameStatistics>().GetStat(StatType2.CreepKilledThisJourney));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void EachKillInTheHerosRoomDropsOneOfTheRoutesMonsterItemsByItsChance()
        {
            MapDefinition route = null;
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                route = MapSystem.Instance2.CurrentUnit;
                // The hero fights in the normal room (its wave keeps the room, and the chapter,
                // uncleared).
                var maps = MapSystem.Instance2.Maps;
                int roomIndex = System.Linq.Enumerable.First(System.Linq.Enumerable.Range(0, maps.RoomCount), i => maps.GetRoom(i).Kind == MapCellType.Normal);
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
                hero.transform.position = maps.GetRoom(roomIndex).WorldBounds.center;
                Assert.True(Engine.RunUntil(() => maps.CurrentRoomIndex == roomIndex, 60));
                // The route's drops: of the monster ones, the weapon has all the weight; the
                // chapter one waits for the chapter's clear.
                route.DropItems = new[]
                {
                    new DropItemConfig { DropFrom = DropSource.Monster, ItemType = Item.ItemKind.Ability, DropChance = 0f },
                    new DropItemConfig { DropFrom = DropSource.Monster, ItemType = Item.ItemKind.Weapon, DropChance = 1f },
                    new DropItemConfig { DropFrom = DropSource.Chapter, ItemType = Item.ItemKind.Weapon, DropChance = 1f },
                };
                Transform drops = MapSystem.Instance2.DropItemManager.DropRoot;

                var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + new Vector3(2f, 0f), roomIndex);
                creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));

                var dropped = drops.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>();
                Assert.Single(dropped);
                Assert.Equal(Item.ItemKind.Weapon, dropped[0].Item.ItemType);
            }
            finally
            {
                // The route table outlives the run.
                if (route != null)
                    route.DropItems = null;
                GameSceneSetup.End();
            }
        }
    }
}
