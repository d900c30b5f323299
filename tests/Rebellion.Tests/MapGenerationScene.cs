using System.Linq;
using Rebellion.AssetBundles;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The example's Game scene in a new run (GameController with the hero, MapSystem with the
    /// "chaptertest" chapter configs) and chapter 2's bundle, as GameController.LoadChapter loads
    /// a chapter's bundle; chapters are then loaded again through its MapSystem.
    /// </summary>
    internal static class MapGenerationScene
    {
        public static MapSystem Fresh()
        {
            GameSceneSetup.NewRun();
            bool loaded = false;
            AssetBundleManager.LoadBundleAndCache("chapter_2").Done(_ => loaded = true);
            Engine.RunUntil(() => loaded, 30);
            return MapSystem.Instance2;
        }

        /// <summary>Loads a chapter as GameController.LoadChapter does and runs frames until it is built.</summary>
        public static bool? Load(MapSystem maps, int chapter, int lower, Direction2 entry)
        {
            bool? loaded = null;
            maps.LoadChapter(chapter, lower, entry, -1).Then(result => loaded = result);
            Engine.RunUntil(() => loaded != null, 120);
            return loaded;
        }

        /// <summary>
        /// The chapter's first level loaded as a run loads it (GameController.LoadChapter), its route narrowed to the kind,
        /// until it lays a room of that kind that the check accepts; returns it once the hero's first room is open.
        /// </summary>
        public static Room RouteRoom(int chapter, MapCellType kind, Direction2 entry, System.Func<Room, bool> wanted = null)
        {
            MapSystem maps = MapSystem.Instance2;
            MapDefinition route = ConfigManager.Instance.GetRoute(chapter, RouteType.Origin);
            MapIndex_MapType_Chance[] kinds = route.TypeChances;
            route.TypeChances = kinds.Where(t => t.MapType == kind).ToArray();
            try
            {
                for (int i = 0; i < 20; i++)
                {
                    // The last chapter's rooms stand until the new ones are built (its doors may still open meanwhile).
                    Room last = maps.Maps.RoomConfigs.FirstOrDefault();
                    GameController.Instance.LoadChapter(chapter, 0, entry, -1);
                    Assert.True(Engine.RunUntil(() => maps.ChapterIndex == chapter && maps.Maps.RoomConfigs.FirstOrDefault() != last && maps.Maps.CurrentRoomIndex != -1 && GameController.Instance.MiniMapShown, 900));
                    Room room = maps.Maps.RoomConfigs.FirstOrDefault(r => r.Kind == kind);
                    if (room != null && (wanted == null || wanted(room)))
                        return room;
                }
            }
            finally
            {
                route.TypeChances = kinds;
            }
            throw new Xunit.Sdk.XunitException("route of chapter " + chapter + " never laid " + kind);
        }

        /// <summary>From the pass room he came in by, the hero walks into the start room and waits there until its doors open.</summary>
        public static UnitController WalkToStart()
        {
            var maps = MapSystem.Instance2.Maps;
            var hero = GameController.Instance.HeroEntity.GetController();
            Room start = maps.RoomConfigs.Single(r => r.Kind == MapCellType.Start);
            ItemSlotTests.WalkTo(hero, start.WorldBounds.center);
            Assert.True(Engine.RunUntil(() => maps.CurrentRoom == start && GameController.Instance.MiniMapShown, 300));
            return hero;
        }

        /// <summary>Once the room's doors open, the hero walks on into the chapter's Destination.</summary>
        public static void WalkOn(UnitController hero)
        {
            var maps = MapSystem.Instance2.Maps;
            Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
            Room destination = maps.RoomConfigs.First(r => r.Kind == MapCellType.Destination);
            ItemSlotTests.WalkTo(hero, destination.WorldBounds.center);
            Assert.True(Engine.RunUntil(() => maps.CurrentRoom == destination, 60));
        }
    }
}
