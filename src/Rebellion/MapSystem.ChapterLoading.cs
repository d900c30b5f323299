/*
 * Builds and tears down the playable map set for a chapter or the basement. The public loaders
 * first clear the current maps with ClearMapsRoutine, which resolves a short moment later, and
 * only then continue loading through a context object. Chapter progress is a tree of MapDefinition
 * routes built from CurrentRouteNode and RouteRoot. BuildRouteTree grows it level by level with
 * ExpandRouteTree and PickNextRoutes, which shares the appearRoutes counts across the whole build.
 * AssignMapNames gives each room a prefab name, InstantiateMaps turns those names into tilemap
 * objects, and AttachMapToSide inserts an extra room into the room grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Promises;
using Newtonsoft.Json;
using CreativeSpore.SuperTilemapEditor;
using Rebellion.AssetBundles;
using Rebellion.Util;
using Utils;

namespace Rebellion
{
    public partial class MapSystem : MonoBehaviour
    {
        /// <summary>
        /// Starts a basement load and returns the promise stored in the context. This method never
        /// resolves that promise itself; LoadBasement2 continues the work once the old maps are
        /// cleared.
        /// </summary>
        public IPromise2 LoadBasement(TilemapGroup basementTilemap)
        {
            var state = new BasementLoadContext();
            state.owner = this;
            state.basementTilemap = basementTilemap;
            state.completion = new Promise();
            // The basement is only built after ClearMapsRoutine resolves, so old map objects are
            // already despawned when LoadBasement2 runs.
            ClearMapsRoutine().Then(state.LoadBasement2);
            return state.completion;
        }

        /// <summary>
        /// Resolves to false at once when the chapter/node pair is not found. Otherwise it selects
        /// the route for the chapter, clears the current maps and loads the new ones, then resolves
        /// to true. If mapId maps to no route, route index 0 is used.
        /// </summary>
        public IPromise<bool> LoadChapter(int chapter, int nodeIndex,
            Direction2 entryDirection, int mapId)
        {
            Promise2<bool> completion = new Promise2<bool>();
            float startTime = Time.realtimeSinceStartup;
            if (ContainsNormalChapter(chapter, nodeIndex))
            {
                int routeIndex;
                if (!MapToRoute(mapId, out routeIndex))
                    routeIndex = 0;
                // The route is selected before the clear starts, so it is already set when the
                // deferred LoadMaps runs.
                GotoRouteByChapter(chapter, nodeIndex, routeIndex);
                var state = new ChapterLoadContext { Owner = this, ChapterIndex = chapter, NodeIndex = nodeIndex,
                    ExcludedDirection = entryDirection, LastTime = startTime, Completion = completion };
                // Inside the callback, the maps are built first. The player's rid is then copied
                // into the role data and the new-chapter event is published. The promise resolves
                // last, so listeners see a fully loaded chapter.
                ClearMapsRoutine().Then(delegate
                    {
                        state.LoadMaps();
                        ConfigProxy.Instance.RoleData.Rid = GameController.Instance.MVP_PlayerCharacter.rid;
                        EventAggregator.Instance.GetEvent<PlayerEnterNewChapterEvent>().Publish(new PlayerEnterNewChapterArgs());
                        // Logs the wall-clock time from the call to this point, which includes the
                        // 0.1 s delay inside ClearMapsRoutine.
                        Util.Log.OutputProfiler("loadtime{0}", Time.realtimeSinceStartup - startTime);
                        completion.Resolve(true);
                    });
            }
            else
            {
                completion.Resolve(false);
            }
            return completion;
        }

        /// <summary>
        /// Inserts a new room of cellType on one side of room mapIndex, between that room and the
        /// neighbour its door on that side leads to. The new room gets index
        /// Maps.RoomConfigs.Count, because it is appended at the end. Only when that door has a
        /// target does anything change; otherwise the method returns without touching Maps.
        /// </summary>
        private void AttachMapToSide(int mapIndex, Direction2 direction, MapCellType cellType)
        {
            Room room = Maps.RoomConfigs[mapIndex];
            MapConfigStructSerializable config = new MapConfigStructSerializable();
            config.Type = cellType;
            // The new room takes the grid cell next to the room. For example, a room at (3,5) with
            // direction Left puts the new room at (2,5); Top would put it at (3,6).
            switch (direction)
            {
                case Direction2.Left:
                    config.X = room.GridPosition.X - 1;
                    config.Y = room.GridPosition.Y;
                    break;
                case Direction2.Bottom:
                    config.X = room.GridPosition.X;
                    config.Y = room.GridPosition.Y - 1;
                    break;
                case Direction2.Right:
                    config.X = room.GridPosition.X + 1;
                    config.Y = room.GridPosition.Y;
                    break;
                case Direction2.Top:
                    config.X = room.GridPosition.X;
                    config.Y = room.GridPosition.Y + 1;
                    break;
            }
            // minX and minY track the lowest coordinate reached, starting from the new room's
            // cell, so that negative positions can be normalised at the end.
            int minX = config.X;
            int minY = config.Y;
            Room newRoom = MapConfigStructSerializable.ToRoom(config);

            Direction2 opposite = ExitPoint.Opposite(direction);
            if (room.GetDoor(direction).SourceMapId != -1)
            {
                //若当前方向不为空
                int neighborIndex = room.GetDoor(direction).SourceMapId;
                Room neighbor = Maps.RoomConfigs[neighborIndex];
                // The room's outward door is rewired to the index the new room will receive when
                // it is appended below.
                room.GetDoor(direction).SourceMapId = Maps.RoomConfigs.Count;

                // The new room keeps the same outward door, now pointing at the old neighbour, and
                // the neighbour's door back points at the new room, so the chain reads room -> new
                // room -> neighbour.
                newRoom.GetDoor(direction).SourceMapId = neighborIndex;
                neighbor.GetDoor(opposite).SourceMapId = Maps.RoomConfigs.Count;
                // Left and Bottom move rooms toward lower coordinates, so only they update minX
                // and minY. Right and Top only increase coordinates and cannot go negative. In
                // every case the inner loop just finds the door on the same side; if that door has
                // a target, the walk moves to it and shifts it too.
                switch (direction)
                {
                    // Each room in the chain beyond the neighbour moves one more cell outward to
                    // make space. The walk follows each room's door on the same side, outward.
                    case Direction2.Left:
                        {
                            Room current = neighbor;
                            bool moved;
                            do
                            {
                                // Example: a neighbour at X 2 moves to X 1. If the chain continues
                                // to a room at X 1, that room moves to X 0, and so on. A room
                                // pushed to X -1 sets minX to -1.
                                int shifted = --current.GridPosition.X;
                                if (shifted < minX)
                                {
                                    minX = shifted;
                                }
                                moved = false;
                                for (Direction2 side = Direction2.Left;
                                    side < Direction2.End;
                                    side++)
                                {
                                    int nextIndex = current.GetDoor(side).SourceMapId;
                                    if (side == direction && nextIndex != -1)
                                    {
                                        current = Maps.GetRoom(nextIndex);
                                        moved = true;
                                        break;
                                    }
                                }
                            } while (moved);
                        }
                        break;
                    case Direction2.Bottom:
                        {
                            Room current = neighbor;
                            bool moved;
                            do
                            {
                                int shifted = --current.GridPosition.Y;
                                if (shifted < minY)
                                {
                                    minY = shifted;
                                }
                                moved = false;
                                for (Direction2 side = Direction2.Left;
                                    side < Direction2.End;
                                    side++)
                                {
                                    int nextIndex = current.GetDoor(side).SourceMapId;
                                    if (side == direction && nextIndex != -1)
                                    {
                                        current = Maps.GetRoom(nextIndex);
                                        moved = true;
                                        break;
                                    }
                                }
                            } while (moved);
                        }
                        break;
                    case Direction2.Right:
                        {
                            Room current = neighbor;
                            bool moved;
                            do
                            {
                                current.GridPosition.X++;
                                moved = false;
                                for (Direction2 side = Direction2.Left;
                                    side < Direction2.End;
                                    side++)
                                {
                                    int nextIndex = current.GetDoor(side).SourceMapId;
                                    if (side == direction && nextIndex != -1)
                                    {
                                        current = Maps.GetRoom(nextIndex);
                                        moved = true;
                                        break;
                                    }
                                }
                            } while (moved);
                        }
                        break;
                    case Direction2.Top:
                        {
                            Room current = neighbor;
                            bool moved;
                            do
                            {
                                current.GridPosition.Y++;
                                moved = false;
                                for (Direction2 side = Direction2.Left;
                                    side < Direction2.End;
                                    side++)
                                {
                                    int nextIndex = current.GetDoor(side).SourceMapId;
                                    if (side == direction && nextIndex != -1)
                                    {
                                        current = Maps.GetRoom(nextIndex);
                                        moved = true;
                                        break;
                                    }
                                }
                            } while (moved);
                        }
                        break;
                }
                // The new room is appended before normalisation, so the shift below also moves it.
                // Its index must equal the Count used when rewiring the doors above.
                Maps.RoomConfigs.Add(newRoom);
                // Shifts every room so the smallest coordinate becomes 0. For example, minX -1
                // adds 1 to every X, so a room at -1 ends at 0 and one at 4 ends at 5.
                if (minX < 0)
                {
                    for (int i = 0; i < Maps.RoomConfigs.Count; i++)
                    {
                        Maps.RoomConfigs[i].GridPosition.X -= minX;
                    }
                }
                if (minY < 0)
                {
                    for (int i = 0; i <
                                              Maps.RoomConfigs.Count; i++)
                    {
                        Maps.RoomConfigs[i].GridPosition.Y -= minY;
                    }
                }
            }
        }

        /// <summary>
        /// 加载地图
        /// </summary>
        public IPromise<bool> LoadChapter(int chapter, int nodeIndex,
            RawMapConfig[] nodes,
            IntListRecord[] routeRecords,
            GridCoord[] pairs,
            int bossIndex)
        {
            // Builds the route tree from the supplied records and loads the pairs before the
            // chapter check. These run even when the chapter is not found and the promise resolves
            // to false. The entry side excluded from the layout is fixed to Bottom here.
            BuildRouteTree(routeRecords, chapter);
            LoadPairs(pairs);

            Promise2<bool> completion = new Promise2<bool>();
            bool found = ContainsNormalChapter(chapter, nodeIndex);
            if (found)
            {
                // Done is used here, where the other LoadChapter uses Then. The continuation is
                // the same: build the maps, set the rid, publish the event, then resolve true.
                ClearMapsRoutine().
                    Done(() =>
                    {
                        new ChapterLoadContext { Owner = this, ChapterIndex = chapter, NodeIndex = nodeIndex,
                            ExcludedDirection = Direction2.Bottom, Completion = completion }.LoadMaps();
                        ConfigProxy.Instance.RoleData.Rid = GameController.Instance.MVP_PlayerCharacter.rid;
                        EventAggregator.Instance.GetEvent<PlayerEnterNewChapterEvent>().Publish(new PlayerEnterNewChapterArgs());
                        completion.Resolve(true);
                    });
            }
            else
            {
                completion.Resolve(false);
            }

            return completion;
        }


        /// <summary>
        /// Same flow as the overload above, taking route node definitions and map entry records
        /// instead of int lists and grid coords.
        /// </summary>
        public IPromise<bool> LoadChapter(int chapter, int nodeIndex,
            RawMapConfig[] nodes,
            RouteNodeDefinition[] routeRecords,
            MapEntryRecord[] pairs,
            int bossIndex)
        {
            BuildRouteTree(routeRecords, chapter);
            LoadPairs(pairs);
            Promise2<bool> completion = new Promise2<bool>();
            bool found = ContainsNormalChapter(chapter, nodeIndex);
            if (found)
            {
                ClearMapsRoutine().
                    Done(() =>
                    {
                        new ChapterLoadContext { Owner = this, ChapterIndex = chapter, NodeIndex = nodeIndex,
                            ExcludedDirection = Direction2.Bottom, Completion = completion }.LoadMaps();
                        ConfigProxy.Instance.RoleData.Rid = GameController.Instance.MVP_PlayerCharacter.rid;
                        EventAggregator.Instance.GetEvent<PlayerEnterNewChapterEvent>().Publish(new PlayerEnterNewChapterArgs());
                        completion.Resolve(true);
                    });
            }
            else
            {
                completion.Resolve(false);
            }


            return completion;
        }

        /// <summary>
        /// 加载地图配置信息
        /// </summary>
        private void LoadLinkPrefabs(string bundleName)
        {
            // Loads the horizontal and vertical link prefabs for the current chapter's region. The
            // asset names are the region type followed by "_Horizontal_Link" or "_Vertical_Link".
            // They are stored in EdgeAnchor's static markers, and the size of each one's ground
            // tilemap is recorded.
            EdgeAnchor.PrimaryMarker =
                AssetBundleManager.LoadAsset<GameObject>(bundleName,
                    GetNormalRegion(chapterIndex).RegionType + "_Horizontal_Link");
            EdgeAnchor.SecondaryMarker =
                AssetBundleManager.LoadAsset<GameObject>(bundleName,
                    GetNormalRegion(chapterIndex).RegionType + "_Vertical_Link");

            GridRect horizontalBounds = CalcMapBounds(EdgeAnchor.PrimaryMarker.GetComponent<TilemapGroup>().FindTilemapByName(GROUND)).CellRect;
            GridRect verticalBounds = CalcMapBounds(EdgeAnchor.SecondaryMarker.GetComponent<TilemapGroup>().FindTilemapByName(GROUND)).CellRect;
            // Sizes are inclusive cell counts: MinX 0 and MaxX 9 give 10. The vertical link's
            // width and height go to DefaultLeftIndex and DefaultRightIndex. The horizontal link's
            // width and height go to DefaultTopIndex and DefaultBottomIndex.
            EdgeAnchor.DefaultLeftIndex = verticalBounds.MaxX - verticalBounds.MinX + 1;
            EdgeAnchor.DefaultRightIndex = verticalBounds.MaxY - verticalBounds.MinY + 1;
            EdgeAnchor.DefaultTopIndex = horizontalBounds.MaxX - horizontalBounds.MinX + 1;
            EdgeAnchor.DefaultBottomIndex = horizontalBounds.MaxY - horizontalBounds.MinY + 1;
        }

        
        /// <summary>
        /// Instantiates one prefab per room, named by the room's Description, and wires each door
        /// to the tilemap that marks it. It then creates the connection anchors, arranges the rooms
        /// and rebuilds the tiles, colliders, lighting, doors, portals and camera bounds.
        /// Descriptions must already be set, since they are the asset names looked up in the
        /// bundle.
        /// </summary>
        private void InstantiateMaps(string bundleName)
        {
            Maps.CurrentRoomIndex = -1;
            List<EdgeAnchor> anchors = new List<EdgeAnchor>();
            for (int i = 0; i < Maps.RoomCount; i++)
            {
                Room room = Maps.GetRoom(i);
                GameObject prefab =
                    AssetBundleManager.LoadAsset<GameObject>(bundleName, room.Description);
                if (prefab == null)
                {
                    Debug.LogError("null no room:" + bundleName + "," + room.Description);
                }

                GameObject instance = Instantiate(prefab);
                room.Tilemap = instance.GetComponent<TilemapGroup>();
                // Rooms with IsActivated set are mirrored on X by a negative scale. This is why
                // horizontal door lookups below swap sides for them.
                instance.transform.localScale = new Vector3(room.IsActivated ? -1 : 1, 1, 1);
                room.Tilemap.transform.parent = MapParent.transform;

                Tilemap ground = room.Tilemap.FindTilemapByName(GROUND);
                room.Layout = CalcMapBounds(ground);
                if (!ModuleLocator.Get<GameSettings>().LightingEnabled)
                {
                    GameSettings.DisableLights(instance);
                }

                // Walks every side from Left up to, but not including, End, giving each door its
                // marker tilemap, bounds and world offset.
                for (Direction2 direction = Direction2.Left; direction != Direction2.End; ++direction)
                {
                    ExitPoint exit = room.GetDoor(direction);
                    string tilemapName;
                    // Pass rooms have no per-side door tilemaps, so every door uses the ground
                    // layer. In a mirrored room, the tilemap authored as the left door sits on the
                    // right, so horizontal sides look up the opposite side's name. Vertical sides
                    // are unaffected by an X flip.
                    if (room.Kind == MapCellType.Vert_Pass
                        || room.Kind == MapCellType.Hori_Pass)
                    {
                        tilemapName = GROUND;
                    }
                    else
                    {
                        if (MapLayout.GetOrientation(direction) == Orientation.Horizontal)
                        {
                            tilemapName = room.IsActivated
                                ? ExitPoint.DirectionName(
                                    ExitPoint.Opposite(direction))
                                : ExitPoint.DirectionName(direction);
                        }
                        else
                        {
                            tilemapName = ExitPoint.DirectionName(direction);
                        }
                    }

                    exit.SourceTilemap = room.Tilemap.FindTilemapByName(tilemapName);
                    exit.SourceTilemap.gameObject.SetActive(true);
                    exit.Link = CalcMapBounds(exit.SourceTilemap);
                    exit.Offset =
                        MapLayout.GetLinkOffset(room.Tilemap.transform.position, exit.WorldRect,
                            direction);
                    // A connection anchor is created only when the door leads to a valid room
                    // index and its slot holds no room.
                    if (Maps.IsValidRoomIndex(exit.SourceMapId) && MapLayout.IsNoRoom(exit.SlotId))
                    {
                        CreateConnection(i, direction, ref anchors);
                    }
                }


                // Pass rooms are hidden after their door data is read; their tilemap objects stay
                // instantiated.
                if (room.Kind == MapCellType.Vert_Pass ||
                    room.Kind == MapCellType.Hori_Pass)
                {
                    room.Tilemap.gameObject.SetActive(false);
                }
            }

            // Maps.Rooms is replaced only when at least one anchor was created; otherwise the
            // existing value is kept.
            if (anchors.Count > 0)
            {
                Maps.Rooms = anchors.ToArray();
            }

            ArrangeMaps();
            // 设定 link的光源大小
            EnvironmentLightingSystem lightingSystem = EnvironmentLightingSystem.Instance;
            // Runs after ArrangeMaps so that tile shifting, collider rebuilds and link light sizes
            // use the final positions. Mesh rebuild, grid bounds, doors and camera bounds follow
            // in that order.
            for (int i = 0; i < Maps.RoomObjectCount; i++)
            {
                ShiftTilesAndRebuildColliders(i, false);
                lightingSystem.ResetMapLinkLightSize(Maps.GetRoomObject(i));
            }

            RebuildTilemapMeshes();
            ComputeGridBounds();
            SpawnDoors(bundleName);
            // Portals are linked only outside Daily mode and outside boss chapters.
            if (GameController.Instance.GameMode != GameMode.Daily && GetCurrentNormalChapterType() != ChapterType.Boss)
                LinkPortals();
            UpdateCameraBounds();
            // Environment colours and the theme controller are applied only when both the chapter
            // and its lower index are set, that is, not -1. The theme controller created here is
            // the one ClearMapsRoutine exits on the next clear.
            if (chapterIndex != -1 && CurrentChapterLower != -1)
            {
                Color[] colors = GetCurChapterConfig(GameController.Instance.GameMode).EnvironmentLightings;
                if (colors != null && colors.Length > 0)
                {
                    Debug.LogFormat("{1}-{2}设置环境光数量：{0}", colors.Length, chapterIndex, CurrentChapterLower);
                    lightingSystem.SetEnvironmentLighttings(colors);
                }

                activeThemeController = StageFactory.Create(regionDefs[chapterIndex].ThemeType);
                if (activeThemeController != null)
                    activeThemeController.Enter();
            }
        }

        /// <summary>
        /// Sets each room's Description, which InstantiateMaps uses as the prefab name. Explicit
        /// names from the current route node come first. Test routes then name every Normal room.
        /// Remaining Normal rooms are named by a weighted random size and a shuffled prefab list,
        /// and non-Normal rooms are named from the region and their kind. Any exception is logged
        /// and rethrown.
        /// </summary>
        private void AssignMapNames()
        {
            try
            {
                if (CurrentRouteNode.Value.MapNames != null)
                {
                    foreach (MapIndex_MapName entry in CurrentRouteNode.Value.MapNames)
                    {
                        if (entry.MapIndex != -1)
                        {
                            // With Reverse set, MapIndex counts from the end: with 8 rooms,
                            // MapIndex 1 names room 6.
                            Maps.GetRoom(entry.Reverse
                                    ? Maps.RoomCount - 1 - entry.MapIndex
                                    : entry.MapIndex)
                                .Description = entry.MapName;
                        }
                    }
                }

                RegionDef region = GetNormalRegion(chapterIndex);
                // Slots 0, 1 and 2 hold the prefab indices for Little, Medium and Large maps. The
                // probs array below uses the same order.
                List<int>[] prefabLists = new List<int>[3];

                if (GameController.Instance.GameMode == GameMode.Daily)
                {
                    prefabLists[0] = GetDailyMapPrefabIndices(
                         chapterIndex, CurrentChapterLower, MapSize.Little);
                    prefabLists[1] = GetDailyMapPrefabIndices(
                        chapterIndex, CurrentChapterLower, MapSize.Medium);
                    prefabLists[2] = GetDailyMapPrefabIndices(
                        chapterIndex, CurrentChapterLower, MapSize.Large);
                }
                else
                {
                    prefabLists[0] = GetNormalMapPrefabIndices(chapterIndex, CurrentChapterLower,
                        MapSize.Little);
                    prefabLists[1] = GetNormalMapPrefabIndices(chapterIndex, CurrentChapterLower,
                        MapSize.Medium);
                    prefabLists[2] = GetNormalMapPrefabIndices(chapterIndex, CurrentChapterLower,
                        MapSize.Large);
                }

                // In test mode every Normal room is named in turn from the three lists joined
                // together, wrapping around. Because those names are now set, the main loop below
                // does not rename them, though it still sets their flip.
                if (OpenTestRoute)
                {
                    List<int> maps = new List<int>();
                    for (int i = 0; i < prefabLists.Length; i++)
                    {
                        maps.AddRange(prefabLists[i]);
                    }

                    int count = 0;
                    for (int i = 0; i < Maps.RoomCount; i++)
                    {
                        Room room = Maps.GetRoom(i);
                        if (room.Kind == MapCellType.Normal)
                        {
                            room.Description = region.RegionType + maps[count % maps.Count];
                            count++;
                        }
                    }
                }

                for (int i = 0; i < 3; i++)
                {
                    if (prefabLists[i] != null)
                    {
                        RandomHelper.ShuffleList(prefabLists[i]);
                    }
                }

                float[] probs = new float[]
                {
                    GetChapterMapSizeProbs(chapterIndex, CurrentChapterLower, MonsterType.Normal,
                        MapSize.Little),
                    GetChapterMapSizeProbs(chapterIndex, CurrentChapterLower, MonsterType.Normal,
                        MapSize.Medium),
                    GetChapterMapSizeProbs(chapterIndex, CurrentChapterLower, MonsterType.Normal,
                        MapSize.Large),
                };
                // A daily challenge with BigMap zeroes the Little and Medium weights, so only
                // Large maps can be chosen.
                if (GameController.Instance.GameMode == GameMode.Daily &&
                    GameController.Instance.DailyChallenge.BigMap)
                {
                    probs[0] = 0;
                    probs[1] = 0;
                }

                // Sizes with no prefabs get zero weight, so the weighted pick cannot land on an
                // empty list.
                for (int i = 0; i < 3; ++i)
                {
                    if (prefabLists[i] == null || prefabLists[i].Count == 0)
                        probs[i] = 0;
                }

                int index = 0;
                for (int i = 0; i < Maps.RoomCount; i++)
                {
                    Room room = Maps.GetRoom(i);
                    if (room.Kind == MapCellType.Normal)
                    {
                        if (string.IsNullOrEmpty(room.Description))
                        {
                            // One counter runs across all sizes. For example, after two picks, a
                            // third pick that lands on a Medium list of 5 uses its entry at index
                            // 2. With a region type R and prefab 12, the name becomes R followed
                            // by 12.
                            int sizeIndex = RandomHelper.WeightedIndex(probs);
                            List<int> prefabList = prefabLists[sizeIndex];
                            int prefabIndex = prefabList[index++ % prefabList.Count];
                            room.Description = region.RegionType + prefabIndex;
                        }

                        // 再根据 30% 的概率翻转地图
                        room.IsActivated = UnityEngine.Random.Range(0f, 1f) > 0.7f ? true : false;
                    }
                    else
                    {
                        // 不是 Normal 类型
                        room.Description = Room.AppendKindCode(region.RegionType,
                            room.Kind);
                        if (string.IsNullOrEmpty(room.Description))
                        {
                            Debug.LogError($"map not asign name:{room.Kind}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Fits MapCollider to the layout's world span, from the origin to the world position of
        /// the last cell. The size is ten times that span, with depth 1 at z 0.5.
        /// </summary>
        private void UpdateCameraBounds()
        {
            Vector2 min = Layout.Origin;
            Vector2 max =
                Layout.ToWorld(Layout.Cells.GetUpperBound(0), Layout.Cells.GetUpperBound(1));
            Vector2 center = (max + min) / 2.0f;
            MapCollider.center = new Vector3(center.x, center.y, 0.5f);

            Vector2 size = (max - min) * 10;
            MapCollider.size = new Vector3(size.x, size.y, 1);
        }

        /// <summary>
        /// Exits the active theme and despawns every child of MapParent. It resolves the returned
        /// promise 0.1 s later through a coroutine, so loaders continue after the delay rather than
        /// in the same frame.
        /// </summary>
        private IPromise2 ClearMapsRoutine()
        {
            var promise = new Promise();
            isClearing = false;
            if (activeThemeController != null)
                activeThemeController.Exit();

            Transform transform = MapParent.transform;
            int count = transform.childCount;
            // Children are walked from the last index down, so indices stay valid if despawning
            // detaches a child from MapParent.
            for (int i = count - 1; i > -1; --i)
            {
                GameObject item = transform.GetChild(i).gameObject;
                item.SetActive(false);
                TrashMan.despawn(item);
            }

            StartCoroutine(DelayedCall(0.1f, () => { promise.Resolve(); }));

            return promise;
        }

        /// <summary>
        /// Chooses up to count routes to follow parent, and may return fewer when too few qualify.
        /// Test mode returns count copies of the Test route. Otherwise, chapter and shared routes
        /// are filtered by two limits, shuffled, and taken from the front. The limits are a per-run
        /// appearance cap kept in appearRoutes and a per-branch cap from the ancestors' route
        /// kinds.
        /// </summary>
        private List<MapDefinition> PickNextRoutes(int chapter, TreeNode<MapDefinition> parent,
            int count)
        {
            List<MapDefinition> result = new List<MapDefinition>(count);

            if (OpenTestRoute)
            {
                for (int j = 0; j < count; j++)
                {
                    result.Add(GetRoute(chapter, RouteType.Test));
                }

                return result;
            }

            int picked = 0;
            if (count - picked > 0)
            {
                List<MapDefinition> routes = GetChapterRoutes(chapter, true);
                if (routes != null)
                {
                    for (int i = routes.Count - 1; i > -1; --i)
                    {
                        MapDefinition route = routes[i];
                        // Level 0 routes are never picked. A positive Level is the most times a
                        // route kind may appear across the whole run. Negative levels are left in
                        // without a cap.
                        if (route.Level == 0)
                        {
                            routes.RemoveAt(i);
                        }
                        else if (route.Level > 0)
                        {
                            // 检查是否已经出现过一次 Route
                            int usedCount;
                            if (appearRoutes.TryGetValue(route.Chapter, out usedCount))
                            {
                                if (usedCount >= route.Level)
                                {
                                    routes.RemoveAt(i);
                                    continue;
                                }
                            }
                            else
                            {
                                // A type seen for the first time is recorded with a count of 0;
                                // only its picks below count.
                                appearRoutes.Add(route.Chapter, 0);
                            }
                        }
                    }

                    // Counts route kinds on the path from parent up to the root, including parent
                    // itself.
                    TreeNode<MapDefinition> node = parent;
                    Dictionary<RouteType, int> ancestorCounts = new Dictionary<RouteType, int>();
                    while (node != null)
                    {
                        if (ancestorCounts.ContainsKey(node.Value.Chapter))
                        {
                            ancestorCounts[node.Value.Chapter]++;
                        }
                        else
                        {
                            ancestorCounts[node.Value.Chapter] = 1;
                        }

                        node = node.Parent;
                    }

                    foreach (var KV in ancestorCounts)
                    {
                        MapDefinition lastRoute = GetRoute(chapter, KV.Key);
                        // When a kind already appears at least Cost times on this branch, every
                        // route of that kind is dropped. For example, with Cost 2, a parent and
                        // grandparent of that kind block a third in a row.
                        if (KV.Value >= lastRoute.Cost)
                        {
                            routes.RemoveAll((r) => { return r.Chapter == KV.Key; });
                        }
                    }

                    RandomHelper.ShuffleList<MapDefinition>(routes);
                    for (int j = 0; picked < count && j < routes.Count; ++picked, ++j)
                    {
                        result.Add(routes[j]);

                        // 记录加入队列中的出现次数
                        int useCount;
                        // Only capped kinds are counted, and the count rises once per pick. A
                        // Level 1 kind picked once is therefore filtered out of every later call.
                        if (result[picked].Level > 0 &&
                            appearRoutes.TryGetValue(result[picked].Chapter, out useCount))
                        {
                            appearRoutes[result[picked].Chapter] = useCount + 1;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Discards the old tree and rebuilds it for the chapter, rooted at its Origin route, then
        /// makes the root the current node. For example, with 4 lower chapters the expansion gets 3
        /// levels. The root is followed by two levels of 2 or 3 picked routes and then a boss
        /// route, giving 4 nodes on every path.
        /// </summary>
        private void BuildRouteTree(int chapter)
        {
            if (CurrentRouteNode != null)
            {
                CurrentRouteNode = null;
            }

            if (RouteRoot != null)
            {
                RouteRoot.ClearChildren();
            }

            MapDefinition origin = GetRoute(chapter, RouteType.Origin);
            int count = GetNormalChapterLowerCount(chapter);

            RouteRoot = new TreeNode<MapDefinition>(origin);

            ExpandRouteTree(chapter, RouteRoot, count - 1);
            CurrentRouteNode = RouteRoot;
        }


        /// <summary>
        /// The daily tree is the DailyChallengeRoute alone. The root is a leaf, so
        /// TryAdvanceRouteNode returns false from it.
        /// </summary>
        private void BuildDailyRouteTree(int chapter)
        {
            if (CurrentRouteNode != null)
            {
                CurrentRouteNode = null;
            }

            if (RouteRoot != null)
            {
                RouteRoot.ClearChildren();
            }

            MapDefinition origin = GetRoute(chapter, RouteType.DailyChallengeRoute);
            RouteRoot = new TreeNode<MapDefinition>(origin);
            CurrentRouteNode = RouteRoot;
        }

        /// <summary>
        /// 生成 MapDefinition 路线用于构造地图
        /// </summary>  
        private void ExpandRouteTree(int chapter, TreeNode<MapDefinition> parent, int remaining)
        {
            // Each call adds one level under parent and recurses with one fewer remaining. A
            // remaining of 1 ends the branch with the boss route.
            if (remaining < 1)
                return;

            // Boss 房的构建比较特殊, 不需要按照正常的方法构建.
            // 如果下一个房间只剩一个那么就直接构造 boss 地图.
            if (remaining == 1)
            {
                parent.AddChild(GetRoute(chapter, RouteType.BossRoute));
            }
            else
            {
                // map num: 2 or 3
                float[] weights = {0.5f, 0.5f};
                int[] counts = {2, 3};
                // The two weights are equal, so each level has 2 or 3 branches at even odds. Fewer
                // are added when PickNextRoutes runs short.
                int pick = RandomHelper.WeightedIndex(weights);

                List<MapDefinition> routes = PickNextRoutes(chapter, parent, counts[pick]);
                for (int i = 0; i < routes.Count; i++)
                {
                    var branch = parent.AddChild(routes[i]);
                    ExpandRouteTree(chapter, branch, remaining - 1);
                }
            }
        }

        /// <summary>
        /// For any chapter other than -1, the result is a new list holding the chapter's own routes
        /// followed by the shared routes stored under -1. Callers can then remove entries without
        /// touching the config lists. For -1, the manager's result is returned as is and may be
        /// null.
        /// </summary>
        public List<MapDefinition> GetChapterRoutes(int chapter, bool filter)
        {
            var jkj = ConfigManager.Instance;
            if (chapter != -1)
            {
                var ret = new List<MapDefinition>();
                var list = jkj.GetChapterRoutes(chapter, filter);
                if (list != null)
                {
                    ret.AddRange(list);
                }

                list = jkj.GetChapterRoutes(-1, filter);
                if (list != null)
                {
                    ret.AddRange(list);
                }

                return ret;
            }

            return jkj.GetChapterRoutes(chapter, filter);
        }

        /// <summary>
        /// Same merge as the overload above, but without the filter argument.
        /// </summary>
        public List<MapDefinition> GetChapterRoutes(int chapter)
        {
            var jkj = ConfigManager.Instance;
            if (chapter != -1)
            {
                var ret = new List<MapDefinition>();
                var list = jkj.GetChapterRoutes(chapter);
                if (list != null)
                {
                    ret.AddRange(list);
                }

                list = jkj.GetChapterRoutes(-1);
                if (list != null)
                {
                    ret.AddRange(list);
                }

                return ret;
            }

            return jkj.GetChapterRoutes(chapter);
        }

        /// <summary>
        /// Looks up the chapter's own route of that type and falls back to the shared chapter -1
        /// entry when none exists. The result may still be null.
        /// </summary>
        public MapDefinition GetRoute(int chapter, RouteType routeType)
        {
            var jkj = ConfigManager.Instance;
            var ret = jkj.GetRoute(chapter, routeType);
            if (ret == null && chapter != -1)
            {
                ret = jkj.GetRoute(-1, routeType);
            }

            return ret;
        }

        /// <summary>
        /// Moves the current node to the child at childIndex and returns true. It returns false,
        /// leaving the node unchanged, when there is no current node or it has no children. The
        /// index range is not checked here.
        /// </summary>
        private bool TryAdvanceRouteNode(int childIndex)
        {
            if (CurrentRouteNode != null && !CurrentRouteNode.IsLeaf)
            {
                CurrentRouteNode = CurrentRouteNode[childIndex];
                return true;
            }

            return false;
        }
    }
}
