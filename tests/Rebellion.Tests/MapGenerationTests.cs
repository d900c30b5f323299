using System;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class MapGenerationTests
    {
        private static byte CellAt(MapLayout layout, Vector2 position)
        {
            var cell = layout.Grid.ToCell(position);
            return layout.Grid.Cells[cell.X, cell.Y];
        }

        [Fact]
        public void AChaptersMapIsBuiltFromItsConfig()
        {
            // Chapter 1-0 of chaptertest: route_1 asks for a 4-room chain of "normal_map" leaving Right, and one of
            // its open room kinds (a chest or an NPC room) for a Normal room whose neighbours are Normal or the end: the third.
            var maps = MapGenerationScene.Fresh();
            RouteRoom(maps, kind => true);
            Assert.Equal("route_1", maps.CurrentUnit.Title);

            MapLayout layout = maps.Maps;
            var rooms = Enumerable.Range(0, layout.RoomCount).Select(layout.GetRoom).ToArray();
            Assert.Equal(new[] { MapCellType.Start, MapCellType.Normal, MapCellType.Destination }, rooms.Where((r, i) => i != 2).Select(r => r.Kind));
            Assert.Contains(rooms[2].Kind, maps.CurrentUnit.TypeChances.Select(t => t.MapType));
            Assert.Equal(new[] { "forest93", "forest1", Room.AppendKindCode("forest", rooms[2].Kind), "forest91" }, rooms.Select(r => r.Description));
            // Linked both ways through the Left and Right doors; a corridor and a door pair on each link.
            Assert.Equal(new[] { -1, 0, 1, 2 }, rooms.Select(r => r.LeftDoor.TargetMapId));
            Assert.Equal(new[] { 1, 2, 3, -1 }, rooms.Select(r => r.RightDoor.TargetMapId));
            Assert.Equal(3, layout.RoomObjectCount);
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(Orientation.horizontal, layout.GetRoomObject(i).Orientation));
            // A corridor's 4 columns of tiles are repeated along its 16 cells.
            Assert.Equal(16, layout.GetRoomObject(0).TargetGroup.FindTilemapByName(MapSystem.GROUND).GridWidth);
            Assert.Equal(Direction2.Right, rooms[0].RightDoor.Door.Side);
            Assert.Equal(Direction2.Left, rooms[3].LeftDoor.Door.Side);
            Assert.False(rooms[0].LeftDoor.Door);
            // A door's two edge towers (its children other than the masks and the door pieces) stand one column inside its room, on either side.
            foreach (var (room, door) in new[] { (rooms[0], rooms[0].RightDoor.Door), (rooms[3], rooms[3].LeftDoor.Door) })
            {
                var edges = Enumerable.Range(0, door.transform.childCount).Select(door.transform.GetChild)
                    .Where(c => c.gameObject != door.Mask && c.gameObject != door.ShadowMask && !c.Find("Door")).ToArray();
                Assert.Equal(2, edges.Length);
                Assert.All(edges, e => Assert.True(room.WorldBounds.Contains(e.position)));
            }

            // Rooms are 20x12 tiles of 0.68, in a row, 16 cells of corridor apart.
            Assert.All(rooms, r => Assert.Equal(new Vector2(13.6f, 8.16f), r.WorldBounds.size));
            Assert.Equal(rooms[0].WorldBounds.xMax + 16 * 0.68f, rooms[1].WorldBounds.xMin, 3);
            Assert.Equal(rooms[0].WorldBounds.yMin, rooms[3].WorldBounds.yMin, 3);
            // Cells: the room's floor is Space, a door's cells are Fill.
            Assert.Equal((byte)CellGrid.CellState.Space, CellAt(layout, rooms[1].WorldBounds.center));
            Assert.Equal((byte)CellGrid.CellState.Fill, CellAt(layout, rooms[1].RightDoor.Door.Bounds.center));
            // The last route node ends in a portal to the next chapter.
            Assert.True(maps.CurrentHolder.IsLeaf);
            Assert.True(rooms[3].Tilemap.GetComponentInChildren<Protal>(true).TransferToNextChapter);
        }

        [Fact]
        public void AChainIsPickedByItsLengthAndEntrySide()
        {
            var maps = MapGenerationScene.Fresh();
            // normal_map0, 1 and 2 (3, 2 and 4 rooms) leave room 0 by its Right door, normal_map3 by its Left, normal_map4 by its Top.
            Assert.Equal(3, maps.RandomGetMapChain("normal_map", Direction2.Right, 3).Count);
            Assert.Equal(4, maps.RandomGetMapChain("normal_map", Direction2.Right, 4).Count);
            Assert.Contains(maps.RandomGetMapChain("normal_map", Direction2.Right).Count, new[] { 2, 3, 4 });
            Assert.Throws<ArgumentOutOfRangeException>(() => maps.RandomGetMapChain("normal_map", Direction2.Left, 4));
            Assert.Equal(1, maps.RandomGetMapChain("normal_map", Direction2.Top, 3)[0].Top);
            // An unknown key, or a side that no chain leaves by, gives no chain.
            Assert.Null(maps.RandomGetMapChain("no_such_map", Direction2.Right, 3));
            Assert.Null(maps.RandomGetMapChain("normal_map", Direction2.Bottom, 3));
        }

        [Fact]
        public void TheEntrySideIsNeverAnExitAndLaterChaptersGetAnEntryPass()
        {
            var maps = MapGenerationScene.Fresh();
            // An unknown chapter resolves false at once.
            Assert.False(MapGenerationScene.Load(maps, 9, 0, Direction2.Bottom));
            // route_1 names only Right: entered from Right no exit is left, and no room is built.
            Assert.Null(MapGenerationScene.Load(maps, 1, 0, Direction2.Right));
            Assert.Null(maps.Maps.RoomConfigs);

            // Past chapter 1 a pass room is laid on the entry side of room 0, linked one way only.
            Assert.True(MapGenerationScene.Load(maps, 2, 0, Direction2.Bottom));
            MapLayout layout = maps.Maps;
            Assert.Equal(5, layout.RoomCount);
            Room pass = layout.GetRoom(3);
            Assert.Equal(MapCellType.Vert_Pass, pass.Kind);
            Assert.Equal("forest96", pass.Description);
            Assert.Equal((3, -1), (layout.GetRoom(0).BottomDoor.TargetMapId, layout.GetRoom(0).BottomDoor.SourceMapId));
            Assert.Equal((0, 0), (pass.TopDoor.TargetMapId, pass.TopDoor.SourceMapId));
            Assert.Equal((0, 1), (pass.GridPosition.Y, layout.GetRoom(0).GridPosition.Y));
            Assert.True(pass.WorldBounds.yMax < layout.GetRoom(0).WorldBounds.yMin);
            Assert.Equal(4, layout.RoomObjectCount);

            // Chapter 2's route is followed by its boss route: the Destination holds no portal but the fox, and the pass room
            // laid beside it (room 4) is the way on to that route.
            Room destination = layout.GetRoom(2);
            Assert.Equal(MapCellType.Destination, destination.Kind);
            Assert.NotNull(destination.Tilemap.GetComponentInChildren<FoxyTraderController>());
            Assert.Null(destination.Tilemap.GetComponentInChildren<Protal>(true));
            Assert.True(maps.MapToRoute(4, out int next));
            Assert.Equal(RouteType.BossRoute, maps.CurrentHolder[next].Value.Chapter);
        }

        /// <summary>
        /// Chapter 1-0 loaded again (GameController.LoadChapter, as a run loads it) until route_1 gives its 4-room chain
        /// with an open room of the wanted kind; returns once the start room is open.
        /// </summary>
        private static Room RouteRoom(MapSystem maps, Func<MapCellType, bool> wanted)
        {
            for (int i = 0; i < 40; i++)
            {
                GameController.Instance.LoadChapter(1, 0, Direction2.Bottom, -1);
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 600));
                if (maps.Maps.RoomCount == 4 && wanted(maps.Maps.GetRoom(2).Kind))
                    return maps.Maps.GetRoom(2);
            }
            throw new Xunit.Sdk.XunitException("route_1 never gave the room");
        }

        [Fact]
        public void ARoutesChestRoomHoldsAChestThatOpensAndRolls()
        {
            var maps = MapGenerationScene.Fresh();
            Room room = RouteRoom(maps, kind => kind == MapCellType.Chest);
            Assert.Equal("forest94", room.Description);
            var chest = room.Tilemap.GetComponentInChildren<ChestController>(true);
            Assert.Equal(room.WorldBounds.center, (Vector2)chest.transform.position);

            // The hero steps off the first room's chest (in reach where he appears), walks in once the room is open
            // and up to the chest, and presses the pick-up button: it opens and rolls its weapon.
            var hero = GameController.Instance.HeroEntity.GetController();
            hero.GetComponent<Rigidbody2D>().position += new Vector2(0f, 3f);
            Engine.RunFrames(3);
            hero.transform.position = room.WorldBounds.center + new Vector2(0f, -2f);
            Assert.True(Engine.RunUntil(() => maps.Maps.CurrentRoomIndex == 2 && GameController.Instance.MiniMapShown, 300));
            hero.GetComponent<Rigidbody2D>().position = chest.transform.position;
            Engine.RunFrames(3);
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.True(Engine.RunUntil(() => chest.RemainingItems == 1, 120));
        }

        [Fact]
        public void ARoutesNpcRoomHoldsItsNpcAndOpensToTheHero()
        {
            var maps = MapGenerationScene.Fresh();
            // Any of route_1's NPC kinds but the vault and the trap room, which lay drops instead of holding an NPC.
            Room room = RouteRoom(maps, kind => kind != MapCellType.Chest && kind != MapCellType.Vault && kind != MapCellType.Trap);
            Assert.Contains(room.Kind, maps.CurrentUnit.TypeChances.Select(t => t.MapType));
            Assert.Contains(room.Tilemap.GetComponentsInChildren<MonoBehaviour>(true),
                c => c is Pickable || c is IPickUpTarget && !(c is GambleTableController table && table.CurrentItem == null));

            // The hero walks in once the start room is open: an NPC room is not locked.
            var hero = GameController.Instance.HeroEntity.GetController();
            hero.transform.position = room.WorldBounds.center + new Vector2(0f, -2f);
            Assert.True(Engine.RunUntil(() => maps.Maps.CurrentRoomIndex == 2, 60));
            Assert.False(room.IsLocked);
            Assert.True(maps.CanOpenCurrentMapDoors());
        }

        /// <summary>route_1's open room can be the healers' room (a supply room: three healers or an item table), the
        /// bandit's, the angel's or the devil's, each holding its NPC: route_1 is loaded with that one of its kinds.</summary>
        [Fact]
        public void Route1LaysTheHealersTheBanditTheAngelTheDevilTheGirlAndTheDeathTable()
        {
            var maps = MapGenerationScene.Fresh();
            MapDefinition route = ConfigManager.Instance.GetRoute(1, RouteType.Origin);
            MapIndex_MapType_Chance[] kinds = route.TypeChances;
            try
            {
                foreach (var (kind, npc) in new[] { (MapCellType.Supply, typeof(HealthNPC)), (MapCellType.Supply, typeof(ItemTableController)), (MapCellType.WantedMan, typeof(WantedManNPC)),
                             (MapCellType.AngleNpc, typeof(AngleNpcController)), (MapCellType.DevilNpc, typeof(DevilNPC)),
                             (MapCellType.NormalNpc, typeof(LittleRedHatGirlNPC)), (MapCellType.Death, typeof(DeathTable)) })
                {
                    route.TypeChances = kinds.Where(t => t.MapType == kind).ToArray();
                    Room room = null;
                    for (int i = 0; i < 20 && room?.Tilemap.GetComponentInChildren(npc, true) == null; i++)
                        room = RouteRoom(maps, k => k == kind);
                    Assert.NotNull(room.Tilemap.GetComponentInChildren(npc, true));
                }
            }
            finally
            {
                route.TypeChances = kinds;
            }
        }

        /// <summary>Chapter 2's random route, let appear twice in a game (AppearTimes) and twice on a path (AppearTimesInChapter), is picked under route_2 and again under itself.</summary>
        [Fact]
        public void ARandomRouteLetAppearTwiceIsPickedTwiceOnTheChaptersPath()
        {
            var maps = MapGenerationScene.Fresh();
            MapDefinition random = ConfigManager.Instance.GetChapterRoutes(2, true).Single();
            random.Level = random.Cost = 2;
            Assert.True(MapGenerationScene.Load(maps, 2, 0, Direction2.Left));
            TreeNode<MapDefinition> first = maps.StartHolder[0];
            Assert.Same(random, first.Value);
            Assert.Equal(1, first.ChildCount);
            Assert.Same(random, first[0].Value);
        }

        [Fact]
        public void Chapter2EnteredFromTheLeftPutsTheHeroInASidePassThatLeadsIntoItsFirstRoom()
        {
            MapGenerationScene.Fresh();
            // The way a pass room at the right of a Destination takes the hero on (GameController.GotoNextChapter).
            GameController.Instance.LoadChapter(2, 0, Direction2.Left, -1);
            MapSystem maps = MapSystem.Instance2;
            Assert.True(Engine.RunUntil(() => maps.ChapterIndex == 2 && maps.Maps.CurrentRoomIndex != -1, 300));
            MapLayout layout = maps.Maps;
            Room pass = layout.CurrentRoom;
            Assert.Equal(MapCellType.Hori_Pass, pass.Kind);
            Assert.Equal("forest95", pass.Description);
            Assert.Equal(layout.CurrentRoomIndex, layout.GetRoom(0).LeftDoor.TargetMapId);
            Assert.True(pass.WorldBounds.xMax < layout.GetRoom(0).WorldBounds.xMin);

            // The stick to the right walks him into room 0.
            CrossPlatformInputManager.SetAxis("Horizontal", 1f);
            bool entered = Engine.RunUntil(() => layout.CurrentRoomIndex == 0, 300);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            Assert.True(entered);

            // Walked into the pass room beside the Destination once room 0 is open, he goes on to chapter 2-1 on the boss route.
            Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
            Room exit = layout.RoomConfigs.Last(r => r.Kind == MapCellType.Hori_Pass || r.Kind == MapCellType.Vert_Pass);
            GameController.Instance.HeroEntity.GetController().transform.position = exit.WorldBounds.center;
            Assert.True(Engine.RunUntil(() => maps.RegionIndex == 1 && layout.CurrentRoomIndex != -1, 600));
            Assert.Equal(RouteType.BossRoute, maps.CurrentUnit.Chapter);
        }
    }
}
