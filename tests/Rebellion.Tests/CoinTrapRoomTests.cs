using System.Linq;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The coin, coin-thief and trap rooms of route_2: a new run's chapter 2 loaded with the route narrowed to the kind,
    /// the hero walking in with the stick from the start room, and on to the Destination.
    /// </summary>
    [Collection("Engine")]
    public class CoinTrapRoomTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>
        /// Chapter 2 loaded as a run loads it (GameController.LoadChapter), route_2 narrowed to the kind, until it lays a
        /// room of that kind that the check accepts; returns it once the hero's room is open. A seed other than 0 seeds the
        /// run's draws first.
        /// </summary>
        private static Room RouteRoom(MapCellType kind, System.Func<Room, bool> wanted, int seed = 0)
        {
            MapSystem maps = MapGenerationScene.Fresh();
            // The hero steps off the first room's chest, in reach where he appears.
            GameController.Instance.HeroEntity.GetController().GetComponent<Rigidbody2D>().position += new Vector2(0f, 3f);
            Engine.RunFrames(3);
            if (seed != 0) Random.InitState(seed);
            return MapGenerationScene.RouteRoom(2, kind, Direction2.Bottom, wanted);
        }

        /// <summary>The hero walks from the start room into the room.</summary>
        private static void WalkIn(UnitController hero, Room room)
        {
            ItemSlotTests.WalkTo(hero, room.WorldBounds.center);
            Assert.Equal(room, MapSystem.Instance2.Maps.CurrentRoom);
        }

        /// <summary>The hero's health and armour together.</summary>
        private static int Life(UnitController hero) => hero.Data.FindComponent<Health2>().Current + hero.GetComponent<ArmorCmp>().Armor.ArmorValue;

        /// <summary>The coin room with its trap (map/CoinTrap, half the time): the bag at its middle, worth three times the
        /// chapter's base price (30), goes to the run's gold as the hero walks onto it, and the trap under it hurts him.</summary>
        [Fact]
        public void TheCoinRoomsBagGoesToTheGoldAndItsTrapHurtsTheHero()
        {
            Room room = RouteRoom(MapCellType.Coin, r => r.Tilemap.GetComponentInChildren<SimpleTrapCmp>(true) != null);
            Assert.Equal(room.WorldBounds.center, (Vector2)room.Tilemap.GetComponentInChildren<SimpleTrapCmp>(true).transform.position);
            var hero = MapGenerationScene.WalkToStart();
            int life = Life(hero);
            WalkIn(hero, room);
            Assert.True(Engine.RunUntil(() => hero.GetComponent<GoldCmp>().CurrentGold() == 90, 120));
            Assert.True(Engine.RunUntil(() => Life(hero) < life, 90));
            MapGenerationScene.WalkOn(hero);
        }

        /// <summary>The coin thieves' room (hidden on the map) holds five thieves (creep 10079), asleep until the hero walks
        /// in; then they wake, and shots and hits knock coins out of them for the run's gold as their health falls by
        /// groups, while they flee to the portal and vanish there; the room opens and the run goes on. In the run of seed 15
        /// a thief stands on the floor cell beside the right door, which closes behind the hero, and flees too.</summary>
        [Fact]
        public void TheThievesWakeAsTheHeroWalksInDropCoinsWhenHitAndFleeThroughThePortal()
        {
            Room room = RouteRoom(MapCellType.HitCoin, r => true, 15);
            Assert.False(room.IsMapVisible);
            var hero = MapGenerationScene.WalkToStart();
            // Walking towards it, the hero brings the room into view: its controller spawns five thieves, asleep.
            Vector2 way = (room.WorldBounds.center - (Vector2)hero.transform.position).normalized;
            CrossPlatformInputManager.SetAxis("Horizontal", way.x);
            CrossPlatformInputManager.SetAxis("Vertical", way.y);
            CoinThiefCmp[] thieves = null;
            Engine.RunUntil(() => (thieves = UnitSpawnMgr.Instance.CreepHolder.GetComponentsInChildren<CoinThiefCmp>(true)).Length > 0, 300);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            CrossPlatformInputManager.SetAxis("Vertical", 0f);
            Assert.Equal(0, MapSystem.Instance2.Maps.CurrentRoomIndex);
            Assert.NotNull(room.Tilemap.GetComponentInChildren<HitCoinController>(true));
            Assert.Equal(5, thieves.Length);
            Assert.All(thieves, t => Assert.Equal(10079, t.GetComponent<UnitController>().Data.Rank));
            Assert.All(thieves, t => Assert.False(t.GetComponent<AiBrain>().enabled));
            Rect door = room.RightDoor.Door.Bounds;
            Assert.Contains(thieves, t => new Rect(door.xMin - 0.68f, door.yMin, 0.68f, door.height).Contains(t.transform.position));
            // The thieves' units of this spawn: a thief's object goes back to its pool and may come back as a later one.
            Unit2[] units = thieves.Select(t => t.GetComponent<UnitController>().Data).ToArray();

            WalkIn(hero, room);
            Assert.False(room.RightDoor.Door.IsOpen);
            var gold = hero.GetComponent<GoldCmp>();
            Assert.True(Engine.RunUntil(() => thieves.All(t => t.GetComponent<AiBrain>().enabled), 60));
            // Action held: the hero shoots the nearest thief (350 health in chapter 2, one coin group a 88 lost).
            CrossPlatformInputManager.SetButtonDown("Action");
            bool shot = Engine.RunUntil(() => units.Any(u => u.FindComponent<Health2>().Current < 350), 60);
            CrossPlatformInputManager.SetButtonUp("Action");
            Assert.True(shot);
            units.First(u => !u.IsActive).GetController().GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(100f, 0f, false, DamageKind.Normal));
            Assert.True(Engine.RunUntil(() => gold.CurrentGold() == 1, 120));

            // Those not killed reach the portal and vanish there, the room opens, and the hero walks on.
            Assert.True(Engine.RunUntil(() => units.All(u => u.IsActive), 300));
            Assert.Equal(1, gold.CurrentGold());
            MapGenerationScene.WalkOn(hero);
        }

        /// <summary>The trap room lays chapter 2's trap map (Trap1 of the chapter_1 bundle) at its middle, its spikes registered
        /// with its TrapCmpMgr, and one reward there (a flask, a weapon chest or a coin bag); a spike walked onto hurts the
        /// hero, and the run goes on.</summary>
        [Fact]
        public void TheTrapRoomsSpikesHurtTheHeroAndTheRunGoesOn()
        {
            Room room = RouteRoom(MapCellType.Trap, r => true);
            Vector2 center = room.WorldBounds.center;
            Assert.True(MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>().Any(d => (Vector2)d.transform.position == center)
                        || room.Tilemap.GetComponentsInChildren<ChestController>(true).Any(c => (Vector2)c.transform.position == center));
            var hero = MapGenerationScene.WalkToStart();
            WalkIn(hero, room);
            var traps = room.Tilemap.GetComponentInChildren<TrapCmpMgr>();
            Assert.Equal("Trap1(Clone)", traps.name);
            SimpleTrapCmp[] spikes = traps.GetComponentsInChildren<SimpleTrapCmp>();
            Assert.Equal(3, traps.SimplePoints.Count);
            Assert.All(spikes, s => Assert.Equal(traps, s.TrapManager));
            int life = Life(hero);
            ItemSlotTests.WalkTo(hero, spikes[0].transform.position);
            Assert.True(Engine.RunUntil(() => Life(hero) < life, 90));
            MapGenerationScene.WalkOn(hero);
        }
    }
}
