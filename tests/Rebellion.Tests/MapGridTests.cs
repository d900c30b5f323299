using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The map grid that spawning and movement search: MapSystem marks each cell from the colliders
    /// and rooms over it, so room floor is walkable, walls and objects are not, and closed doors
    /// block their cells.
    /// </summary>
    [Collection("Engine")]
    public class MapGridTests
    {
        private static string DataFolder([CallerFilePath] string callerPath = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(callerPath), "..", "..", "src", "Resources"));
        }

        [Fact]
        public void CellsTakeWallObjectAndFloorStatesAndTheNearestSpaceIsRoomFloor()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataFolder());
            int wallLayer = LayerMask.NameToLayer("Wall");
            var host = new GameObject("MapSystem");
            host.SetActive(false);
            var parent = new GameObject("MapParent");
            parent.AddComponent<BoxCollider>();
            var map = host.AddComponent<MapSystem>();
            map.MapParent = parent;
            map.MapColliderLayer = (1 << wallLayer) | (1 << GameLayers.ObjectLayer);
            host.SetActive(true);

            var room = new Room { Tilemap = new GameObject("Room").AddComponent<TilemapGroup>() };
            room.Layout = new MapBounds { WorldRect = new Rect(0f, 0f, 6.8f, 6.8f) };
            map.Maps.RoomConfigs = new List<Room> { room };
            map.Maps.Grid.Cells = new byte[20, 20];

            var wall = new GameObject("Wall") { layer = wallLayer };
            wall.transform.position = map.Maps.Grid.ToWorld(2, 2);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            var crate = new GameObject("Crate") { layer = GameLayers.ObjectLayer };
            crate.transform.position = map.Maps.Grid.ToWorld(4, 4);
            crate.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);

            map.UpdateMapGridInfo(2, 2);
            map.UpdateMapGridInfo(4, 4);
            map.UpdateMapGridInfo(6, 6);
            Assert.Equal(CellGrid.CellState.Fill, map.Maps.Grid.GetState(2, 2));
            Assert.Equal(CellGrid.CellState.Occupy, map.Maps.Grid.GetState(4, 4));
            Assert.Equal(CellGrid.CellState.Space, map.Maps.Grid.GetState(6, 6));

            // A hero placed on the wall moves to the nearest floor cell of the room.
            Assert.Equal(new Vector2?(map.Maps.Grid.ToWorld(6, 6)),
                map.Maps.Grid.FindNearestSpaceFromWorld(map.Maps.Grid.ToWorld(6, 6), 0));
            Assert.Null(map.Maps.Grid.FindNearestSpaceFromWorld(map.Maps.Grid.ToWorld(2, 2), 0));

            // A closed door's rect is written as blocked, whatever lies under it.
            map.UpdateMapGridInfo(new Rect(map.Maps.Grid.ToWorld(6, 6) - new Vector2(0.3f, 0.3f), new Vector2(0.6f, 0.6f)),
                CellGrid.CellState.Fill);
            Assert.Equal(CellGrid.CellState.Fill, map.Maps.Grid.GetState(6, 6));
            Engine.Reset();
        }
    }
}
