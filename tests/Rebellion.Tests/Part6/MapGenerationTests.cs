using System;
using System.Linq;
using UnityEngine;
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
            Assert.True(MapGenerationScene.Load(maps, 1, 0, Direction2.Bottom));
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

            // Rooms are 20x12 tiles of 0.68, in a row, 16 cells of corridor apart.
            Assert.All(rooms, r => Assert.Equal(new Vector2(13.6f, 8.16f), r.WorldBounds.size));
            Assert.Equal(rooms[0].WorldBounds.xMax + 16 * 0.68f, rooms[1].WorldBounds.xMin, 3);
            Assert.Equal(rooms[0].WorldBounds.yMin, rooms[3].WorldBounds.yMin, 3);
            // Cells: the room's floor is Space, a door's cells are Fill.
            Assert.Equal((byte)CellGrid.CellState.Space, CellAt(layout, rooms[1].WorldBounds.center));
            Assert.Equal((byte)CellGrid.CellState.Fill, CellAt(layout, rooms[1].RightDoor.Door.Bounds.center));
            // The last route node ends in a portal to the next chapter.
            Assert.True(maps.CurrentHolder.IsLeaf);
            Assert.True(rooms[3].Tilemap.GetComponentInChildren<Protal>().TransferToNextChapter);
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
            Assert.Equal(4, layout.RoomCount);
            Room pass = layout.GetRoom(3);
            Assert.Equal(MapCellType.Vert_Pass, pass.Kind);
            Assert.Equal("forest96", pass.Description);
            Assert.Equal((3, -1), (layout.GetRoom(0).BottomDoor.TargetMapId, layout.GetRoom(0).BottomDoor.SourceMapId));
            Assert.Equal((0, 0), (pass.TopDoor.TargetMapId, pass.TopDoor.SourceMapId));
            Assert.Equal((0, 1), (pass.GridPosition.Y, layout.GetRoom(0).GridPosition.Y));
            Assert.True(pass.WorldBounds.yMax < layout.GetRoom(0).WorldBounds.yMin);
            Assert.Equal(3, layout.RoomObjectCount);
        }
    }
}
