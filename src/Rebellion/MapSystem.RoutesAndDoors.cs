/*
 * Builds and finishes a chapter map made of grid-placed rooms. ExtendEdge enlarges a room's grid
 * bounds, area rect and bottom offset along its orientation. ShiftTilesAndRebuildColliders then
 * reads that enlarged length, repeats a block of tiles across it on every layer, and rebuilds box
 * colliders from the tiles that block bullets. BuildRoutes walks the rooms depth-first through
 * door SourceMapId links via CollectRoutes, stores each route as an index path in
 * Maps.TileIndices, and marks rooms as Branch or Destination. AssignRouteDoors adds pass rooms off
 * Destination rooms through CreateExitNode, AssignNodeKinds and MarkBossNodes retype Normal rooms,
 * LinkPortals pairs portals between routes, and SpawnDoors places door prefabs on linked sides.
 */
using CreativeSpore.SuperTilemapEditor;
using Rebellion.AssetBundles;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Rebellion
{
    public partial class MapSystem : MonoBehaviour
    {
        //计算顺序
        //一：计算错开子地图
        void ExtendEdge(int _anchorIndex, int _newLength)
        {
            // Grid info, area rect and bottom offset are edited as locals and stored back into the
            // room at the end, so an early return leaves the room unchanged.
            var ChapterMap_data = Maps.GetRoomObject(_anchorIndex);
            var gridInfo = ChapterMap_data.GridInfo;
            var areaRect=ChapterMap_data.AreaRect;
            var bottomOffset = ChapterMap_data.BottomOffset;

            if (ChapterMap_data.Orientation ==Orientation.horizontal)
            {
                // piany is the number of cells to add, or to remove if negative, along the width.
                // Example: width 10, new length 16, cell width 0.5 gives piany 6 and pianx 3, so
                // MaxX grows by 6 and both the rect's max x and the bottom offset grow by 3. The
                // rect's min is untouched, so the room grows toward +x.
                int piany = _newLength - gridInfo.Width;
                if (piany == 0)
                {
                    return;
                }
                var pianx = piany * Maps.Grid.CellSize.x;
                gridInfo.MaxX += piany;
                // Rect.max returns a copy, so it is changed through a temporary and assigned back.
                var maxvec = areaRect.max;
                maxvec.x += pianx;
                areaRect.max =maxvec ;
                bottomOffset.x += pianx;
            }
            else
            {
                // Vertical rooms mirror the horizontal case, using height, MaxY and the cell's y
                // size, so they grow toward +y.
                int piany = _newLength - gridInfo.Height;
                if (piany == 0)
                {
                    return;
                }
                var piancx = piany * Maps.Grid.CellSize.y;
                gridInfo.MaxY += piany;
                var maxvec = areaRect.max;
                maxvec.y += piancx;
                areaRect.max = maxvec;
                bottomOffset.y += piancx;
            }
            // These writes are what apply the new size to the room.
            ChapterMap_data.GridInfo = gridInfo;
            ChapterMap_data.AreaRect = areaRect;
            ChapterMap_data.BottomOffset = bottomOffset;
        }

        //二：计算主地图错开
        void ShiftTilesAndRebuildColliders(int _anchorIndex,bool _updateMesh=false)
        {
            //初始化
            var ChapterMap_data = Maps.GetRoomObject(_anchorIndex);
            // The tile copy below relies on the width or height already set by ExtendEdge.
            var gridInfo = ChapterMap_data.GridInfo;
            var areaRect = ChapterMap_data.AreaRect;
            var targetGroup = ChapterMap_data.TargetGroup;
            var layercount = targetGroup.Tilemaps.Count;
            // Holds, per layer, the offset in cells between the layer's grid cell (0,0) and the
            // first cell of the room's area rect, used to turn room-relative indices into that
            // layer's tile indices.
            var layer_olddePianNumList = new int[layercount];
            bool reachedEnd = false;

            //错开地图计算
            if (ChapterMap_data.Orientation == Orientation.horizontal)
            {
                float sizen = Maps.Grid.CellSize.x;
                // minx is the world x of the centre of the rect's first column, which lines up
                // with the cell centre returned for grid cell (0,0).
                float minx = areaRect.xMin + sizen / 2;
                for (int i = 0; i < layercount; i++)
                {
                    var minxs = TilemapPositionUtil.GetGridWorldPos(targetGroup.Tilemaps[i], 0, 0).x;
                    // Example: rect xMin 0 and cell width 1 give minx 0.5; if the layer's cell
                    // (0,0) centre is at x 2.5, the offset is 2. RoundToInt absorbs float error.
                    layer_olddePianNumList[i] = Mathf.RoundToInt((minxs - minx) / sizen);
                }

                int __newLength = gridInfo.Width;
                // Stamps the block of DefaultTopIndex columns by DefaultBottomIndex rows starting
                // at MinX, MinY at steps of DefaultTopIndex. Example with DefaultTopIndex 4, MinX
                // 0, width 10: x=4 copies columns 0..3 to 4..7, x=8 copies columns 0..1 to 8..9,
                // and at column 10 the end is reached.
                for (int x = EdgeAnchor.DefaultTopIndex; x < __newLength && !reachedEnd; x += EdgeAnchor.DefaultTopIndex)
                {
                    for (int a = gridInfo.MinX; a < gridInfo.MinX + EdgeAnchor.DefaultTopIndex && !reachedEnd; a++)
                    {
                        for (int b = gridInfo.MinY; b < gridInfo.MinY + EdgeAnchor.DefaultBottomIndex; b++)
                        {

                            // The break leaves the row loop and reachedEnd ends the two outer
                            // loops, so a partial last block stops exactly at the new length.
                            if (x + a >= __newLength)
                            {
                                reachedEnd = true;
                                break;
                            }
                            for (int i = 0; i < layercount; i++)
                            {
                                var curLayer = targetGroup.Tilemaps[i];
                                var olddePianNum = layer_olddePianNumList[i];
                                // Each layer copies from and to itself, with both source and
                                // destination columns shifted by that layer's own offset.
                                curLayer.SetTileData(x + a - olddePianNum, b, curLayer.GetTileData(a - olddePianNum, b));
                            }     
                        }
                    }
                }
            }
            else
            {
                // Vertical rooms repeat the same procedure with rows: DefaultRightIndex sets the
                // block height and step, and DefaultLeftIndex sets how many columns are copied.
                float sizen = Maps.Grid.CellSize.y;
                float miny = areaRect.yMin + Maps.Grid.CellSize.y / 2;
                for (int i = 0; i < layercount; i++)
                {
                    var minyz = TilemapPositionUtil.GetGridWorldPos(targetGroup.Tilemaps[i], 0, 0).y;
                    layer_olddePianNumList[i] = Mathf.RoundToInt((minyz - miny) / sizen);
                }

                int __newLength = gridInfo.Height;
                for (int x = EdgeAnchor.DefaultRightIndex; x < __newLength && !reachedEnd; x += EdgeAnchor.DefaultRightIndex)
                {
                    for (int a = gridInfo.MinY; a < gridInfo.MinY + EdgeAnchor.DefaultRightIndex && !reachedEnd; a++)
                    {
                        for (int b = gridInfo.MinX; b < gridInfo.MinX + EdgeAnchor.DefaultLeftIndex; b++)
                        {

                            if (x + a >= __newLength)
                            {
                                reachedEnd = true;
                                break;
                            }
                            for (int i = 0; i < layercount; i++)
                            {
                                var curLayer = targetGroup.Tilemaps[i];
                                var olddePianNum = layer_olddePianNumList[i];
                                // Tile coordinates are (column, row), so here the shifted index is
                                // the second argument.
                                curLayer.SetTileData(b, x + a - olddePianNum, curLayer.GetTileData(b, a - olddePianNum)); 
                            }
                        }
                    }
                }  
            }
            //更新
            if (_updateMesh)
            {
                // Meshes are rebuilt here only when _updateMesh is true.
                for (int i = 0; i < layercount; i++)
                {
                    targetGroup.Tilemaps[i].UpdateMeshImmediate();
                }
            }
            //碰撞器计算
            for (int i = 0; i < layercount; i++)
            {
                var thelayer = targetGroup.Tilemaps[i];
                // Only layers with a child named "Collider2D" get their colliders rebuilt.
                var colliderObj = thelayer.transform.Find("Collider2D");
                if (colliderObj)
                {
                    int width = thelayer.GridWidth;
                    int height = thelayer.GridHeight;
                    // Occupancy grid indexed [row, column] relative to the layer's min grid cell:
                    // 1 where a tile blocks bullets, 0 otherwise.
                    int[,] colldata = new int[height, width];

                    var minx = thelayer.MinGridX;
                    var miny = thelayer.MinGridY;
                    var maxx = thelayer.MaxGridX;
                    var maxy = thelayer.MaxGridY;

                    for (int x = minx; x <=maxx; x++)
                    {
                        for (int y = miny; y <=maxy; y++)
                        {
                            // An empty cell counts as open.
                            var this_point = thelayer.GetTile(x, y);
                            if(this_point==null)
                            {
                                colldata[y - miny, x - minx] = 0;
                            }
                            else
                            {
                                var thetilecoll = this_point.collData;
                                // A tile counts as solid only if it has a collider type and can
                                // collide with bullets.
                                if (thetilecoll.type == TileColliderType.None || !thetilecoll.CanCollideBullet)
                                {
                                    colldata[y - miny, x - minx] = 0;
                                }
                                else
                                {
                                    colldata[y - miny, x - minx] = 1;
                                }
                            }
                        }
                    }

                    global::Utils.RegionSegmenter.BuildRunSegments(colldata);
                    var cellSize = thelayer.CellSize;
                    // Returns segments whose Start and End are cells in the occupancy grid, with X
                    // as column and Y as row; adding minx and miny below maps them back to layer
                    // coordinates.
                    var list = global::Utils.RegionSegmenter.BuildRunSegments(colldata);
                    // With no solid tiles the list is empty and the layer's existing BoxCollider2D
                    // components are left in place.
                    if (list.Count > 0)
                    {
                        var colliderobj = colliderObj.gameObject;
                        var colliders = colliderobj.GetComponents<BoxCollider2D>();
                        if (colliders!=null && colliders.Length!=0)
                        {
                            for (int j = 0; j < colliders.Length; j++)
                            {
                                // Unity's Destroy takes effect after the current frame's update,
                                // so the old boxes briefly coexist with the new ones added below.
                                Destroy(colliders[j]);
                            }
                        }
                        foreach (var item in list)
                        {
                            // The centres of the segment's two end cells are averaged to get the
                            // centre of the whole rectangle.
                            var minPosWorld = TilemapPositionUtil.GetGridWorldPos(thelayer, item.Start.X + minx, item.Start.Y + miny);
                            var maxPosWorld = TilemapPositionUtil.GetGridWorldPos(thelayer, item.End.X + minx, item.End.Y + miny);
                            var centernPos = (minPosWorld + maxPosWorld) * 0.5f;
                            // BoxCollider2D.offset is local, so the world centre is converted into
                            // the layer's local space.
                            centernPos = thelayer.transform.worldToLocalMatrix.MultiplyPoint3x4(centernPos);
                            // Size counts end cells inclusively. Example: Start (2,0), End (5,1)
                            // with a 1x1 cell gives a 4 by 2 box.
                            var size = new Vector3(cellSize.x * (item.End.X - item.Start.X + 1),
                            cellSize.y * (item.End.Y - item.Start.Y + 1), 0);
                            var newboxCollider2d = colliderobj.AddComponent<BoxCollider2D>();
                            newboxCollider2d.offset = centernPos;
                            // Adding one percent of a cell in each dimension makes neighbouring
                            // boxes overlap slightly rather than meet exactly.
                            newboxCollider2d.size = (Vector2)size + (cellSize * 0.01f);
                        }
                    }

                }
            }

        }
        /// <summary>
        /// 深搜找根节点
        /// </summary>
        void BuildRoutes()
        {
            // Starts with one empty route; CollectRoutes fills it from room 0 and appends a new
            // list for every extra branch.
            List<List<int>> temp = new List<List<int>>();
            temp.Add(new List<int>());
            //从0节点开始
            CollectRoutes(0, 0,ref temp);

            // Copies the lists into a jagged array; each inner array is one route from room 0,
            // ending at a room marked Destination.
            Maps.TileIndices = new int[temp.Count][];
            for (int i = 0; i < temp.Count; i++)
            {
                Maps.TileIndices[i] = new int[temp[i].Count];
                temp[i].CopyTo(Maps.TileIndices[i]);
            }
        }
         /// <summary>
         /// 配置节点主出入口
         /// </summary>
        void AssignRouteDoors()
        {
            // NextRouteMap is rebuilt from scratch, mapping each new exit room's index to the
            // child route node it leads to.
            NextRouteMap.Clear();
            //每层可选主出入口
            var listCount = CurrentRouteNode.ChildCount;

            for (int routeIndex = 0; routeIndex < Maps.RoomCount; routeIndex++)
            {
                var mapdata= Maps.GetRoom(routeIndex);
                if (mapdata.Kind == MapCellType.Destination)
                {
                    // Candidate exits are the sides of the Destination room that have no target
                    // room yet.
                    List<Direction2> tiaoke = new List<Direction2>();
                    for (Direction2 i = Direction2.Left; i < Direction2.End; i++)
                    {
                        if (mapdata.GetDoor(i).TargetMapId== -1)
                        {
                            tiaoke.Add(i);
                        }
                    }
                    var temp_listes = new List<Direction2>[listCount];
                   
                    int[] randxz = new int[listCount];
                    for (int i = 0; i < listCount; i++)
                    {
                        // The free sides are reshuffled for each child, so each child gets its own
                        // random order before its LockedSides are filtered out.
                        global::Utils.RandomHelper.ShuffleList(tiaoke);
                        temp_listes[i] = new List<Direction2>();
                        if (CurrentRouteNode[i].Value.LockedSides == null)
                        {
                            temp_listes[i].AddRange(tiaoke);
                        }
                        else
                        {
                            foreach (var item in tiaoke)
                            {
                                if (!Array.Exists(CurrentRouteNode[i].Value.LockedSides, _data => { return _data == item; }))
                                {
                                    temp_listes[i].Add(item);
                                }
                            }
                        }

                        randxz[i] = i;
                    }
                    // Sorts child indices by how many sides each may use, fewest first, with
                    // children that have none placed last, so the most constrained children choose
                    // first. Example: counts [3,0,1] give order [2,0,1].
                    Array.Sort(randxz, (ms, I) =>
                    {
                        var iCount = temp_listes[ms].Count;
                        var jCount = temp_listes[I].Count;

                        if (iCount == 0)
                            return int.MaxValue;

                        if (jCount == 0)
                            return int.MinValue;

                        if (iCount > jCount)
                            return 1;

                        if (iCount < jCount)
                            return -1;

                        return 0;
                    });
                    //推荐出口
                    Dictionary<Direction2, int> pathInes = new Dictionary<Direction2, int>();
                    // Greedy assignment: each child takes the first side in its list that no
                    // earlier child took, and a child whose sides are all taken gets none.
                    // Example: child 2 with {Top} takes Top, then child 0 with {Top, Left, Right}
                    // takes whichever of Left or Right comes first.
                    for (int i = 0; i < listCount; i++)
                    {
                        var value = randxz[i];
                        foreach (var item in temp_listes[value])
                        {
                            if (!pathInes.ContainsKey(item))
                            {
                                pathInes.Add(item, value);
                                break;
                            }
                        }
                    }

                    //连接路线
                    foreach (var item in pathInes)
                    {
                        // A side that is already occupied yields -1 and adds no entry.
                        var nroutecode = CreateExitNode(routeIndex, item.Key);
                        if (nroutecode != -1)
                        {
                            NextRouteMap.Add(nroutecode, item.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 创建节点
        /// </summary>
        int CreateExitNode(int _thisRequestRouteCode, Direction2 _laidInSide,bool attach=true)
        {
            // Adds a pass room one grid step from the requesting room on the given side when that
            // side has no target, and returns the new room's index; otherwise returns -1 and
            // changes nothing. Top and Bottom create a vertical pass, and Left and Right a
            // horizontal one. The new room's opposite door targets the requester.
            Room _thisRouteData = Maps.GetRoom(_thisRequestRouteCode);
            var suppAttachSide = _thisRouteData.GetDoor(_laidInSide);
            //不存在节点
            if (suppAttachSide.TargetMapId == -1)
            {
                Room routeInfo = new Room();
                routeInfo.Label = "终点";

                // Every door of the new room starts as a fresh ExitPoint, with only the side
                // facing the requester filled in below.
                routeInfo.TopDoor = new ExitPoint();
                routeInfo.BottomDoor = new ExitPoint();
                routeInfo.LeftDoor = new ExitPoint();
                routeInfo.RightDoor = new ExitPoint();
                routeInfo.EnemyCount = 0;

                var gridPos = _thisRouteData.GridPosition;
                switch (_laidInSide)
                {
                    case Direction2.Top:
                        gridPos.Y++;
                        routeInfo.Kind = MapCellType.Vert_Pass;
                        routeInfo.BottomDoor.TargetMapId = _thisRequestRouteCode;
                        // attach decides which side records the walk link in SourceMapId. With
                        // attach true, the requester's door points at the new room. With attach
                        // false, the new room's door points back at the requester.
                        if (!attach)
                        {
                            routeInfo.BottomDoor.SourceMapId = _thisRequestRouteCode;
                        }
                        break;
                    case Direction2.Bottom:
                        gridPos.Y--;
                        routeInfo.Kind = MapCellType.Vert_Pass;
                        routeInfo.TopDoor.TargetMapId = _thisRequestRouteCode;
                        if (!attach)
                        {
                            routeInfo.TopDoor.SourceMapId = _thisRequestRouteCode;
                        }
                        break;
                    case Direction2.Right:
                        gridPos.X++;
                        routeInfo.Kind = MapCellType.Hori_Pass;
                        routeInfo.LeftDoor.TargetMapId = _thisRequestRouteCode;
                        if (!attach)
                        {
                            routeInfo.LeftDoor.SourceMapId = _thisRequestRouteCode;
                        }
                        break;
                    case Direction2.Left:
                        gridPos.X--;
                        routeInfo.Kind = MapCellType.Hori_Pass;
                        routeInfo.RightDoor.TargetMapId = _thisRequestRouteCode;
                        if (!attach)
                        {
                            routeInfo.RightDoor.SourceMapId = _thisRequestRouteCode;
                        }
                        break;
                }
                routeInfo.GridPosition = gridPos;
     
                // RoomCount is read before the Add below, so it equals the number of rooms before
                // this one.
                suppAttachSide.TargetMapId = Maps.RoomCount;
                if (attach)
                {
                    suppAttachSide.SourceMapId = suppAttachSide.TargetMapId;
                }

                Maps.RoomConfigs.Add(routeInfo);
                //重新适配坐标
                if(gridPos.X < 0)
                {
                    // A room placed left of X 0 shifts every room, including the new one, right by
                    // the same amount. Example: X of -1 adds 1 to every room's X, so no coordinate
                    // is negative.
                    foreach (var item in Maps.RoomConfigs)
                    {
                        item.GridPosition.X -= gridPos.X;
                    }
                }
                // The same shift applies to rows when the new room lands below Y 0.
                if (gridPos.Y < 0)
                {
                    foreach (var item in Maps.RoomConfigs)
                    {
                        item.GridPosition.Y -= gridPos.Y;
                    }
                }
                return suppAttachSide.TargetMapId;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Appends the room to its route, then scans each door's SourceMapId. A neighbour qualifies
        /// if its index is valid, it is not a pass room, and it is not already on this route. The
        /// first neighbour continues this route; each further one gets a new list copied from the
        /// route so far, and the room is marked Branch. A room with no qualifying neighbour becomes
        /// Destination. Example: room 0 linked to rooms 1 and 2 gives routes [0,1] and [0,2].
        /// </summary>
        void CollectRoutes(int _thisRequestRouteCode, int _thisRouteIndex, ref List<List<int>> _thisOutList)
        {
            _thisOutList[_thisRouteIndex].Add(_thisRequestRouteCode);

            Room _thisRouteInfo = Maps.GetRoom(_thisRequestRouteCode);
            int thisCanGoCount = 0;

            // The snapshot is taken before any child extends this list, so branch copies hold only
            // the path up to this room.
            int[] onceRoutes = _thisOutList[_thisRouteIndex].ToArray();
            List<ChildLink> blanchList = new List<ChildLink>();
            for (Direction2 i = Direction2.Left; i < Direction2.End; i++)
            {
                var nextRoute = _thisRouteInfo.GetDoor(i).SourceMapId;
                if (Maps.IsValidRoomIndex(nextRoute))
                {
                    bool canGo = true;
                    Room nextRouteInfo = Maps.GetRoom(nextRoute);
                    if (nextRouteInfo.Kind == MapCellType.Hori_Pass
                        || nextRouteInfo.Kind == MapCellType.Vert_Pass)
                    {
                        canGo = false;

                    }
                    else
                    {
                        // The cycle check looks only at this route's own path, so one room can
                        // appear on several routes.
                        foreach (var item in onceRoutes)
                        {
                            if (item == nextRoute)
                            {
                                canGo = false;
                                break;
                            }
                        }
                    }

                    if (canGo)
                    {
                        if (thisCanGoCount > 0)
                        {
                            _thisOutList.Add(new List<int>(onceRoutes));
                            _thisRouteInfo.Kind = MapCellType.Branch;
                            //分支
                            blanchList.Add(new ChildLink(nextRoute, _thisOutList.Count - 1));
                        }
                        else
                        {
                            blanchList.Add(new ChildLink(nextRoute, _thisRouteIndex));
                        }
                        thisCanGoCount++;
                    }

                }
            }

            if (thisCanGoCount == 0)
            {
                _thisRouteInfo.Kind = MapCellType.Destination;
            }

            // Recursion runs only after every door has been scanned, so all branch lists already
            // exist before any child is walked.
            foreach (var item in blanchList)
            {
                CollectRoutes(item.Column, item.Row, ref _thisOutList);
            }
        }

        bool MarkBossNodes()
        {
            // In a Boss chapter, every Normal room becomes Boss with one enemy, while other kinds
            // are left as they are; the result says whether the chapter is a boss chapter.
            if (chapterConfigs[chapterIndex][CurrentChapterLower].ChapterType == ChapterType.Boss)
            {
                for (int i = 0; i < Maps.RoomCount; i++)
                {
                    var data=Maps.GetRoom(i);
                    if (data.Kind == MapCellType.Normal)
                    {
                        data.Kind = MapCellType.Boss;
                        data.EnemyCount = 1;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        List<int> FindNormalEndNodes()
        {
            var ret = new List<int>();
            // Starts at index 1, so room 0 is never a candidate. A Normal room qualifies when
            // every door that has a target leads to a Normal or Destination room; a room with no
            // targets qualifies too.
            for (int i = 1; i < Maps.RoomCount; i++)
            {
                Room this_routeinfo = Maps.GetRoom(i);
                if (this_routeinfo.Kind == MapCellType.Normal)
                {
                    bool istrue = true;
                    for (Direction2 j = Direction2.Left; j < Direction2.End; j++)
                    {
                        var checkdata = this_routeinfo.GetDoor(j);
                        if (checkdata.TargetMapId == -1)
                        {
                            continue;
                        }
                        Room twice_info = Maps.GetRoom(checkdata.TargetMapId);
                        if (twice_info.Kind != MapCellType.Normal
                             && twice_info.Kind != MapCellType.Destination)
                        {
                            istrue = false;
                            break;
                        }
                    }
                    if (istrue)
                    {
                        ret.Add(i);
                    }

                }
            }
            return ret;
        }
        /// <summary>
        /// 随机特殊节点
        /// </summary>
        void AssignNodeKinds()
        {
            // Entries with MapIndex -1 form a general pool, and the others pin type options to a
            // specific room. curCount counts assigned kinds for which Room.IsRandomKind holds,
            // capped by CurrentRouteNode.Value.Seed.
            var roomTypeGeneras = CurrentRouteNode.Value.TypeChances;
            if (roomTypeGeneras == null || roomTypeGeneras.Length == 0)
            {
                return;
            }
            //特殊节点数量
            int curCount = 0;
            //配置有固定节点的字典
            var desInd_MapType_ChanceDic = new Dictionary<int, List<MapType_Chance>>();
            //木有固定节点的配置
            var other_MapType_ChanceDic = new List<MapType_Chance>();
            foreach (var item in roomTypeGeneras)
            {
                if (item.MapIndex == -1)
                {
                    other_MapType_ChanceDic.Add(new MapType_Chance() { MapType = item.MapType, Chance = item.Chance });
                }
                else
                {
                    //计算出实际的方格位置（大多是镜像翻转方格）
                    int maplocal = item.Reverse ? Maps.GetRoomIndicesOfType(MapCellType.Destination)[0] - item.MapIndex : item.MapIndex;
                    //只能替换普通的节点
                    if (Maps.GetRoom(maplocal).Kind == MapCellType.Normal)
                    {
                        if (!desInd_MapType_ChanceDic.TryGetValue(maplocal, out var res))
                        {
                            res = new List<MapType_Chance>();
                            desInd_MapType_ChanceDic.Add(maplocal, res);
                        }

                        res.Add(new MapType_Chance() { MapType = item.MapType, Chance = item.Chance });
                    }

                }
            }
            //配置了固定位置地图节点的
            if (desInd_MapType_ChanceDic.Count > 0)
            {
                foreach (var item in desInd_MapType_ChanceDic)
                {
                    // Reaching the cap here returns from the whole method, so the general pool
                    // below is skipped as well.
                    if (curCount >= CurrentRouteNode.Value.Seed)
                    {
                        return;
                    }
                    var length = item.Value.Count;
                    MapCellType[] types = new MapCellType[length];
                    float[] chance = new float[length];
                    for (int i = 0; i < length; i++)
                    {
                        types[i] = item.Value[i].MapType;
                        chance[i] = item.Value[i].Chance;
                    }

                    // Picks one of the room's pinned options, weighted by the Chance values.
                    var getInde = global::Utils.RandomHelper.WeightedIndex(chance);
                    var underType = types[getInde];
                    Maps.GetRoom(item.Key).Kind = underType;
                    // Only kinds for which IsRandomKind is true count toward the cap; other kinds
                    // are assigned without using it up.
                    if (Room.IsRandomKind(underType))
                    {
                        curCount++;
                    }
                }
            }

            if (other_MapType_ChanceDic.Count > 0)
            {
                // Pool candidates come from FindNormalEndNodes, excluding rooms that already had
                // pinned options.
                var normal_arry = FindNormalEndNodes();
                foreach (var keys in desInd_MapType_ChanceDic.Keys)
                {
                    normal_arry.Remove(keys);
                }
                //还有可配置节点
                if (normal_arry.Count > 0)
                {
                    int length = other_MapType_ChanceDic.Count;
                    MapCellType[] types = new MapCellType[length];
                    float[] chance = new float[length];
                    for (int i = 0; i < length; i++)
                    {
                        types[i] = other_MapType_ChanceDic[i].MapType;
                        chance[i] = other_MapType_ChanceDic[i].Chance;
                    }
                    // Each pass removes at least the chosen room from the candidates, so the loop
                    // ends once the cap is reached or the candidates run out.
                    while (curCount < CurrentRouteNode.Value.Seed && normal_arry.Count > 0)
                    {
                        var getInde = global::Utils.RandomHelper.WeightedIndex(chance);
                        var underType = types[getInde];
                        // Range with int arguments excludes the maximum, so any candidate index
                        // can be picked.
                        var setNumberIndex = normal_arry[UnityEngine.Random.Range(0, normal_arry.Count)];
                        var curdata = Maps.GetRoom(setNumberIndex);
                        curdata.Kind = underType;
                        // Zeroing the chosen type's weight keeps it from being weighted again on
                        // later picks.
                        chance[getInde] = 0;
                        normal_arry.Remove(setNumberIndex);
                        // Removing the chosen room's neighbours keeps pool-typed rooms from being
                        // directly connected.
                        for (Direction2 i = Direction2.Left; i < Direction2.End; i++)
                        {
                            var routedata = curdata.GetDoor(i);
                            if (routedata.TargetMapId != -1)
                            {
                                normal_arry.Remove(routedata.TargetMapId);
                            }
                        }
                        if (Room.IsRandomKind(underType))
                        {
                            curCount++;
                        }
                    }
                }
            }
        }

        void LinkPortals()
        {

            var protalPairPrefabs = AssetBundleManager.LoadAsset<GameObject>("item/protal2pair");

            // First deactivates the portals returned by GetSecondaryPortals(false) in every Normal
            // room.
            for (int i = 0; i < Maps.RoomCount; i++)
            {
                var route = Maps.GetRoom(i);
                if (route.Kind == MapCellType.Normal)
                {
                    var protals = route.GetSecondaryPortals(false);
                    foreach (var item in protals)
                    {
                        item.gameObject.SetActive(false);
                    }
                }
            }

            // With several routes, each route's end room is linked to the first Normal room along
            // that route.
            if (Maps.TileIndices.Length > 1)
            {
                for (int i = 0; i < Maps.TileIndices.Length; i++)
                {
                    int[] thread = Maps.TileIndices[i];
                    // thisround is the route's last room, the one its portal pair leads to.
                    int thisRouteCode = thread[thread.Length - 1];
                    var thisround = Maps.GetRoom(thisRouteCode);
                    //把可交互节点找出来
                    for (int j = 0; j < thread.Length; j++)
                    {
                        thisRouteCode = thread[j];
                        var beCutData = Maps.GetRoom(thisRouteCode);
                        //可交互
                        if (beCutData.Kind == MapCellType.Normal)
                        {
                            Room curData = Maps.GetRoom(thisRouteCode);
                            var protalList = curData.GetSecondaryPortals(true);
                            for (Direction2 k = Direction2.Left; k < Direction2.End; k++)
                            {
                                var routenode = curData.GetDoor(k);
                                //找到即为该节点
                                if (routenode.SourceMapId == thread[j + 1])
                                {
                                    //用传送门连接
                                    Vector2 setPos = routenode.WorldRect.center;
                                    float distance = float.MaxValue;
                                    Protal2 protal_B = null;
                                    foreach (var item in protalList)
                                    {
                                        // Squared distance is enough to find the portal nearest
                                        // the door's centre.
                                        var sizez= (item.transform.position - (Vector3)setPos).sqrMagnitude;
                                        if (sizez< distance)
                                        {
                                            protal_B = item;
                                            distance = sizez;
                                        }
                                    }
                                    if (protal_B)
                                    {
                                        protal_B.gameObject.SetActive(true);
                                        var protalPair= GameObject.Instantiate(protalPairPrefabs).GetComponent<ProtalPair>();
                                        protalPair.transform.parent = beCutData.Tilemap.transform;
                           
                                        var protal_A = thisround.GetSecondaryPortals(true)[0];
                                        protal_A.gameObject.SetActive(true);

                                        protalPair.Portal1 = protal_B;
                                        protalPair.Portal2 = protal_A;
                                        // Both portals of the pair start with Running false.
                                        protalPair.Portal1.Running = false;
                                        protalPair.Portal2.Running = false;
                                    }
                                    // The end room's first portal from GetPortals(false) is set
                                    // Inactive whether or not a nearby portal was found.
                                    thisround.GetPortals(false)[0].State = Protal.PortalState.Inactive;

                                    break;
                                }
                            }
                            // Only the first Normal room on each route is processed.
                            break;
                        }
                    }
                }
            }
            else if(Maps.TileIndices.Length == 1)
            {
                //重置最后一个节点出入口
               var protals= Maps.GetRoom(Maps.TileIndices[0][Maps.TileIndices[0].Length - 1]).GetSecondaryPortals(true);
                // With a single route, only the first secondary portal of its last room is
                // deactivated.
                if (protals != null && protals.Length != 0)
                {
                    protals[0].gameObject.SetActive(false);
                }
            }
            else
            {
                // Zero routes is reported as an error.
                Debug.LogError("improssible！");
            }

        }

        void SpawnDoors(string type)//创建门
        {
            // The prefab path combines the type argument, the normal region's RegionType and DOOR.
            var doorPre = AssetBundleManager.LoadAsset<GameObject>($"{type}/{GetNormalRegion(chapterIndex).RegionType}{DOOR}");
            //便利所有地图
            for (int j = 0; j < Maps.RoomCount; j++)
            {
                
                var maproute = Maps.GetRoom(j);
                for (Direction2 disSide = Direction2.Left; disSide != Direction2.End; disSide = (Direction2)(disSide + 1))
                {
                    ExitPoint thisDir = maproute.GetDoor(disSide);

                    // Handles sides linked through SourceMapId whose Door is still null; the room
                    // on the far side is handled in the same pass.
                    if (Maps.IsValidRoomIndex(thisDir.SourceMapId) && thisDir.Door == null)
                    {
                        //只有普通节点存在门
                        if (maproute.Kind != MapCellType.Hori_Pass && maproute.Kind != MapCellType.Vert_Pass)
                        {
                            //当前地图是否放置门
                            if (thisDir.IsOpen)
                            {
                                // The door is parented to the room's tilemap and centred on the
                                // door's world rect.
                                var door = UnityEngine.Object.Instantiate(doorPre).GetComponent<DoorController>();
        
                                door.transform.parent = maproute.Tilemap.transform;
                                door.transform.position = thisDir.WorldRect.center;
                                //查询主流程的下一个节点以判断是什么颜色的门
                                //查询到主流程即为主流程色门
                                var nextFlow = GetNextRoute(thisDir.SourceMapId);
                                if (nextFlow != null)
                                {
                                    door.CreateDoor(maproute, disSide, GetTowerPrefab(nextFlow.Layout), 1.5f);
                                }
                                else if (CurrentRouteNode != null)
                                {
                                    door.CreateDoor(maproute, disSide, GetTowerPrefab(CurrentRouteNode.Value.Layout), 1f);
                                }
                                else
                                {
                                    door.CreateDoor(maproute, disSide, GetTowerPrefab(ItemQuality.white), 1f);
                                }

                            }
                            // Hides the door's source tilemap and updates grid info twice: first
                            // the door rect with null, then the door's bounds with Fill.
                            thisDir.SourceTilemap.gameObject.SetActive(false);
                            UpdateMapGridInfo(thisDir.WorldRect, null);
                            UpdateMapGridInfo(thisDir.Door.Bounds, CellGrid.CellState.Fill);



                        }
                        //反方向节点
                        var thatMapRoute = Maps.GetRoom(thisDir.SourceMapId);
                        if (thatMapRoute.Kind != MapCellType.Hori_Pass && thatMapRoute.Kind != MapCellType.Vert_Pass)
                        {
                            Direction2 thatThisSideDir = ExitPoint.Opposite(disSide);
                            ExitPoint thatDisDir = thatMapRoute.GetDoor(thatThisSideDir);
                            //当前地图是否放置门
                            if (thatDisDir.IsOpen)
                            {
                                var door = UnityEngine.Object.Instantiate(doorPre).GetComponent<DoorController>();

                                door.transform.parent = thatMapRoute.Tilemap.transform;
                                door.transform.position = thatDisDir.WorldRect.center;
                                //另一个连接最终还是只到达当前节点
                                //主流程
                                if (CurrentRouteNode != null)
                                {
                                    // Doors on the far side always use the current route node's
                                    // Layout, or white quality when there is no current node.
                                    door.CreateDoor(thatMapRoute, thatThisSideDir, GetTowerPrefab(CurrentRouteNode.Value.Layout), 1f);
                                }
                                else
                                {
                                    door.CreateDoor(thatMapRoute, thatThisSideDir, GetTowerPrefab(ItemQuality.white), 1f);
                                }


                            }
                            // The far side's tilemap and grid info are updated the same way as the
                            // near side.
                            thatDisDir.SourceTilemap.gameObject.SetActive(false);
                            UpdateMapGridInfo(thatDisDir.WorldRect, null);
                            UpdateMapGridInfo(thatDisDir.Door.Bounds, CellGrid.CellState.Fill);



                        }

                    }

                }

            }
        }
        GameObject GetTowerPrefab(ItemQuality quality)
        {
            // Maps each quality to a tower asset path; any other quality returns null, which is
            // then passed to CreateDoor.
            switch (quality)
            {
                case ItemQuality.white:
                    return AssetBundleManager.LoadAsset<GameObject>("item/greentower");
                case ItemQuality.blue:
                    return AssetBundleManager.LoadAsset<GameObject>("item/bluetower");
                case ItemQuality.purple:
                    return AssetBundleManager.LoadAsset<GameObject>("item/purpletower");
                case ItemQuality.golden:
                    return AssetBundleManager.LoadAsset<GameObject>("item/goldentower");
                default:
                    return null;
            }

        }
    }
}
