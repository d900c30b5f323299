/*
 * Keeps a byte grid of cell states (Occupy, Fill, Space) in step with 2D colliders, works out
 * world bounds for tilemaps, finds empty spots inside rooms, picks random monster groups for a
 * chapter within a strength range, and walks and queries chapter tables. Every grid refresh path
 * ends in UpdateMapGridInfo(int, int) unless a fixed state is forced, which writes the cells
 * directly. The chapter tables are nested dictionaries keyed by chapter and then by index, with a
 * normal and a daily copy; each public query picks one copy by GameMode and passes it to a shared
 * static helper. Monster selection runs in order: GetChapterMonsters gives the candidates,
 * GetChapterStrength gives the strength and count range, and SelectMonsterCombination is called
 * once per region.
 */
using UnityEngine;
using Algorithms;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine.Rendering;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Rebellion {
    public partial class MapSystem : MonoBehaviour {

        /// <summary>
        /// Tests a box 0.9 of a cell wide, centred on the cell's world position, so colliders that
        /// only touch the cell's border are less likely to be caught. Hits go into the shared
        /// OverlapBuffer, and count is the number of hits written there, so only the first count
        /// entries are read.
        /// </summary>
        public void UpdateMapGridInfo(int X, int Y) {
            Vector2 p = Maps.Grid.ToWorld(X, Y);
            int count = Physics2D.OverlapBox(p, Maps.Grid.CellSize * 0.9f, 0.0f, ObstacleFilter, OverlapBuffer);
            // Any collider decides the cell. It is Occupy if one collider is on the object or
            // bullet-object layer, and Fill otherwise. Room and room-object bounds are only
            // checked for cells with no collider.
            if (count > 0) {
                // Set by the first collider found on the object or bullet-object layer, after
                // which the scan stops. If no hit is on those layers, the cell is marked Fill.
                bool IsBlockCell = false;
                for (int i = 0; i < count; ++i) {
                    Collider2D cld = OverlapBuffer[i];
                    if (cld.gameObject.layer == GameLayers.ObjectLayer || cld.gameObject.layer == GameLayers.BulletObjectLayer) {
                        IsBlockCell = true;
                        break;
                    }
                }
                // CellState values are cast to byte because Cells stores raw bytes.
                Maps.Grid.Cells[X,Y] = (byte)(IsBlockCell ? CellGrid.CellState.Occupy : CellGrid.CellState.Fill);
                return;
            }

            // Rooms are checked before room objects, and the first containing one wins; both give
            // Space.
            for (int k = 0; k < Maps.RoomCount; ++k) {
                Room rf = Maps.GetRoom(k);
                if (rf.WorldBounds.Contains(p)) {
                    Maps.Grid.Cells[X,Y] = (byte)CellGrid.CellState.Space;
                    return;
                }
            }

            for (int k = 0; k < Maps.RoomObjectCount; ++k) {
                var rf = Maps.GetRoomObject(k);
                if (rf.AreaRect.Contains(p)) {
                    Maps.Grid.Cells[X,Y] = (byte)CellGrid.CellState.Space;
                    return;
                }
            }

            // A cell with no collider that lies outside every room and every room object still
            // ends up as Space.
            Maps.Grid.Cells[X,Y] = (byte)CellGrid.CellState.Space;
        }

        public void UpdateMapGridInfoByWorldPosition(Vector2 p) {
            // Converts the world point to its grid cell and then runs the same collider and room
            // test as the cell overload.
            Point2D gp = Maps.Grid.ToCell(p);
            UpdateMapGridInfo(gp.X, gp.Y);
        }

        public void UpdateMapGridInfo(Point2D[] plist) {
            // Checks each point again on its own, in array order. A null array throws when Length
            // is read.
            for(int i = 0; i < plist.Length; ++i)
            {
                Point2D p = plist[i];
                UpdateMapGridInfo(p.X, p.Y);
            }
        }

        /// <summary>
        /// 重置地图信息
        /// </summary>
        public void ResetMapGridInfo(Point2D[] plist, CellGrid.CellState state)
        {
            // Writes the given state into every listed cell without any physics query, so whatever
            // colliders are there are ignored until the cells are checked again.
            for(int i = 0; i < plist.Length; ++i)
            {
                Point2D p = plist[i];
                Maps.Grid.Cells[p.X, p.Y] = (byte)state;
            }
        }

        /// <summary>
        /// 更新地图中的可放置地块
        /// </summary>
        public void UpdateMapGridInfo(Rect rect, CellGrid.CellState? state = null) {
            // ToCellRegion gives inclusive min and max cells, so each axis holds Max - Min + 1
            // cells. For example, MinX 2, MaxX 4, MinY 1 and MaxY 2 give 3 × 2 = 6 points.
            GridRect gr = Maps.Grid.ToCellRegion(rect);
            Point2D[] plist = new Point2D[(gr.MaxX-gr.MinX+1)*(gr.MaxY-gr.MinY+1)];
            // Starts at -1 because the loop pre-increments before each write, so the first point
            // lands at index 0.
            int idx = -1;
            for(int x = gr.MinX; x <= gr.MaxX; ++x)
            {
                for(int y = gr.MinY; y <= gr.MaxY; ++y)
                {
                    plist[++idx] = new Point2D(x,y);
                }
            }
            // With no state given, every cell in the region is checked again against colliders and
            // rooms. With a state given, every cell is set to it directly.
            if (state != null) {
                ResetMapGridInfo(plist, state.Value);
            } else {
                UpdateMapGridInfo(plist);
            }
        }

        /// <summary>
        /// 计算Map的Bounds
        /// </summary>
        public static MapBounds CalcMapBounds(Tilemap map) {
            // CellRect copies the tilemap's grid extents as they are. WorldRect takes the world
            // positions of the two corner cells, puts each axis into min and max order, and widens
            // every side by half a cell. For example, corner cells at x 0 and x 9 with cell width
            // 1 give minX -0.5, maxX 9.5 and a width of 10.
            MapBounds bounds = new MapBounds();
            bounds.CellRect.MinX = map.MinGridX;
            bounds.CellRect.MinY = map.MinGridY;
            bounds.CellRect.MaxX = map.MaxGridX;
            bounds.CellRect.MaxY = map.MaxGridY;
            Vector3 halfSize = map.CellSize/2;
            Vector3 minCellPos = TilemapPositionUtil.GetGridWorldPos(map, map.MinGridX, map.MinGridY);
            Vector3 maxCellPos = TilemapPositionUtil.GetGridWorldPos(map, map.MaxGridX, map.MaxGridY);
            float minX, minY, maxX, maxY;
            global::Utils.GeometryUtils.MinMax(minCellPos.x, maxCellPos.x, out minX, out maxX);
            global::Utils.GeometryUtils.MinMax(minCellPos.y, maxCellPos.y, out minY, out maxY);

            minX -= halfSize.x;
            maxX += halfSize.x;
            minY -= halfSize.y;
            maxY += halfSize.y;
            bounds.WorldRect = new Rect(minX, minY, maxX - minX, maxY - minY);
            return bounds;
        }

        /// <summary>
        /// Returns the union of the world extents of every tilemap in the group, with each tilemap
        /// padded by half of its own cell size. With no tilemaps, the starting values stay as they
        /// are: the rect starts at float.MaxValue and has a negative infinite width and height.
        /// </summary>
        public static Rect CalcMapGroupBounds(TilemapGroup grp) {
            float minX, minY, maxX, maxY;
            minX = minY = float.MaxValue;
            maxX = maxY = float.MinValue;
            Vector2 halfCellSize;
            foreach (Tilemap map in grp.Tilemaps) {
                Vector2 mapBmin = TilemapPositionUtil.GetGridWorldPos(map, map.MinGridX, map.MinGridY);
                Vector2 mapBmax = TilemapPositionUtil.GetGridWorldPos(map, map.MaxGridX, map.MaxGridY);
                // Worked out again for each tilemap because tilemaps in one group can have
                // different cell sizes.
                halfCellSize = map.CellSize/2;
                Vector2 mmin = mapBmin-halfCellSize;
                Vector2 mmax = mapBmax+halfCellSize;
                if (mmin.x < minX) {
                    minX = mmin.x;
                }
                if (mmax.x > maxX) {
                    maxX = mmax.x;
                }
                if (mmin.y < minY) {
                    minY = mmin.y;
                }
                if (mmax.y > maxY) {
                    maxY = mmax.y;
                }
            }
            return new Rect(minX, minY, maxX-minX, maxY-minY);
        }

        /// <summary>
        /// Returns null when rid is -1 or when RoomConfigs is null, and both checks run before
        /// GetRoom is called. Otherwise it searches the grid for the nearest space from npos,
        /// limited to that room's world bounds.
        /// </summary>
        public Vector2? FindPointEmpty(Vector3 npos, int rid) {
            if (rid == -1 || Maps.RoomConfigs == null) {
                return null;
            }
            return Maps.Grid.FindNearestSpaceFromWorld(npos, Maps.GetRoom(rid).WorldBounds, null, 0);
        }

        public Vector2? FindPointEmpty(Vector2 wpos, Point2D gpos, int rid) {
            // This overload does not check rid or RoomConfigs before calling GetRoom. It returns
            // the centre of the found block of space, or null when no block is found.
            System.Nullable<Rect> r = Maps.Grid.FindNearestSpaceBlockInRect(wpos, gpos, Maps.GetRoom(rid).WorldBounds, null, 0);
            if (r == null) {
                return null;
            }
            return r.Value.center;
        }

        /// <summary>
        /// 获得章节的怪物刷新点信息
        /// </summary>
        private List<Monster_Spawn_Struct> GetChapterMonsters(int chapter, int index, MonsterType type = MonsterType.Normal) {
            // Looks up NormalMonsterNames by chapter, then index, then monster type. It returns
            // null if any key is missing or the name list is empty. Names with no entry in
            // MonstersByName are skipped without notice, so the result can be an empty list rather
            // than null.
            Dictionary<int, Dictionary<MonsterType, List<string>>> pc;
            if (!NormalMonsterNames.TryGetValue(chapter, out pc)) {
                return null;
            }
            Dictionary<MonsterType, List<string>> lc;
            if (!pc.TryGetValue(index, out lc)) {
                return null;
            }
            List<string> l;
            if (!lc.TryGetValue(type, out l)) {
                return null;
            }
            if (l.Count == 0) {
                return null;
            }
            List<Monster_Spawn_Struct> spawns = new List<Monster_Spawn_Struct>();
            for (int i = 0; i < l.Count; ++i) {
                string mn = l[i];
                Monster_Spawn_Struct mss;
                if (MonstersByName.TryGetValue(mn, out mss)) {
                    spawns.Add(mss);
                }
            }

            return spawns;
        }

        /// <summary>
        /// Finds a group of monsters whose summed Strength lies between lstrength and rstrength.
        /// Counts are tried in random order. For each count, every combination of candidates is
        /// tried, with the same candidate allowed in more than one slot, and the first match is
        /// returned. The result is null when no count yields a match. A single count costs up to
        /// listSize^count sums.
        /// </summary>
        private List<Monster_Spawn_Struct> SelectMonsterCombination(List<Monster_Spawn_Struct> candidates, float lstrength, float rstrength, params int[] countRange) {
            if (candidates.Count == 0 || countRange.Length == 0) {
                return null;
            }
            // Shuffles the caller's array in place, so a larger count can be tried before a
            // smaller one. The array stays in its new order afterwards.
            global::Utils.RandomHelper.Shuffle<int>(countRange);
            Monster_Spawn_Struct[] spawnArray = candidates.ToArray();
            int listSize = candidates.Count;
            for (int cri = 0; cri < countRange.Length; ++cri) {
                int count = countRange[cri];
                // Each slot gets its own shuffled copy of the candidates. The search still covers
                // every combination, but the first match found is a random one rather than always
                // the same group.
                Monster_Spawn_Struct[][] clist = new Monster_Spawn_Struct[count][];
                for (int i = 0; i < count; ++i) {
                    clist[i] = new Monster_Spawn_Struct[listSize];
                    System.Array.Copy(spawnArray, clist[i], listSize);
                    global::Utils.RandomHelper.Shuffle<Monster_Spawn_Struct>(clist[i]);
                }
                int[] sidx = new int[count];
                for (int i = 0; i < count; ++i) {
                    sidx[i] = 0;
                }
                int maxIdx = count - 1;
                bool stop = false;
                do {
                    float ss = 0;
                    for(int i = 0; i < count; ++i) {
                        ss += clist[i][sidx[i]].Strength;
                    }
                    // Accepts sums within 0.01 of either end of the range. For example, with a
                    // range of 10 to 12, a sum of 9.995 is accepted and a sum of 12.02 is not.
                    if (lstrength-ss <= 0.01f && ss-rstrength <= 0.01f) {
                        List<Monster_Spawn_Struct> check_result = new List<Monster_Spawn_Struct>(count);
                        for(int i = 0; i < count; ++i) {
                            check_result.Add(clist[i][sidx[i]]);
                        }
                        return check_result;
                    }
                    // Moves the slot indices forward like an odometer, with the last slot changing
                    // fastest. With listSize 3 and 2 slots, [0,2] becomes [0,3] and then carries
                    // to [1,0]. The search for this count ends when slot 0 would carry.
                    ++sidx[maxIdx];
                    for (int i = maxIdx; i > -1; --i) {
                        if (sidx[i] == listSize) {
                            if (i == 0) {
                                stop = true;
                                break;
                            } else {
                                sidx[i] = 0;
                                ++sidx[i-1];
                            }
                        }
                    }
                } while (!stop);
            }
            return null;
        }
        
        /// <summary>
        /// 随机获得章节出怪信息
        /// </summary>
        public List<List<Monster_Spawn_Struct>> RandomGetChapter_Monsters(int ChapterID, int index, int regionCount, MonsterType type = MonsterType.Normal, MapSize mapSizeLevel = MapSize.Medium) {
            // Always returns a list and never null. It holds one group for each region where a
            // match was found, so it can hold fewer than regionCount groups. It is empty when
            // there are no candidates or no strength config.
            List<List<Monster_Spawn_Struct>> retl = new List<List<Monster_Spawn_Struct>>();
            List<Monster_Spawn_Struct> monsters = GetChapterMonsters(ChapterID, index, type);
            if (monsters == null || monsters.Count == 0) {
                return retl;
            }
            Chapter_MapSize_Strength cms = GetChapterStrength(ChapterID, index, type, mapSizeLevel);
            if (cms == null) {
                return retl;
            }
            // Fills rc with every count from MinCount to MaxCount inclusive. For example, MinCount
            // 2 and MaxCount 4 give [2, 3, 4]. The same array is shuffled again by each region's
            // call.
            int[] rc = new int[cms.MaxCount-cms.MinCount+1];
            for(int i = 0; i < rc.Length; ++i) {
                rc[i] = cms.MinCount+i;
            }
            for (int i = 0; i < regionCount; ++i) {
                List<Monster_Spawn_Struct> ms = SelectMonsterCombination(monsters, cms.MinStrength, cms.MaxStrength, rc);
                if (ms != null && ms.Count > 0) {
                    // Non-Medium sizes clone each chosen entry through a JSON round trip before
                    // scaling. Without the clone, scaling would change the Monsters entries held
                    // in MonstersByName and would build up on every call. Small keeps a multiplier
                    // of 1, so it only clones. Large multiplies by 1.2 and rounds, so a count of 3
                    // becomes 4 and a count of 5 becomes 6.
                    if (mapSizeLevel != MapSize.Medium) {
                        float mtimes = 1f;
                        if (mapSizeLevel == MapSize.Large) {
                            mtimes = 1.2f;
                        }
                        for (int j = 0; j < ms.Count; ++j) {
                            ms[j] = JsonConvert.DeserializeObject<Monster_Spawn_Struct>(JsonConvert.SerializeObject(ms[j]));
                            for(int l = 0; l < ms[j].Monsters.Count; ++l) {
                                ms[j].Monsters[l].Count = Mathf.RoundToInt(ms[j].Monsters[l].Count*mtimes);
                            }
                        }
                    }
                    retl.Add(ms);
                }
            }
            return retl;
        }

        public List<Chapter> GetChapters(ChapterType chapterType = ChapterType.Unknown) {
            List<Chapter> chapters = new List<Chapter>();
            // The walk starts from (1, -1), so the first pair probed is (1, 0), and chapter 0 is
            // never listed. It stops when TryGetNextNormalChapter returns false.
            int pc = 1;
            int pi = -1;
            if (chapterType == ChapterType.Unknown) {
                // 没有章节类型限制
                while(TryGetNextNormalChapter(pc, pi, out int nc, out int ni)) {
                    chapters.Add(new Chapter(nc, ni));
                    pc = nc;
                    pi = ni;
                }
            } else {
                // 有章节类型限制
                while(TryGetNextNormalChapter(pc, pi, out int nc, out int ni)) {
                    // GetNormalChapterType indexes the table directly, which cannot fail here
                    // because the pair was just found to exist.
                    if (GetNormalChapterType(nc, ni) == chapterType) {
                        chapters.Add(new Chapter(nc, ni));
                    }
                    pc = nc;
                    pi = ni;
                }
            }
            return chapters;
        }

        /// <summary>
        /// 章节是否存在
        /// </summary>
        public bool IsChapterExist(int chapter, int index, GameMode mode) {
            // Daily mode checks DailyChallengeChapters, and every other mode checks
            // chapterConfigs.
            if (mode == GameMode.Daily) {
                return ContainsDailyChapter(chapter, index);
            }
            return ContainsNormalChapter(chapter, index);
        }

        private bool ContainsNormalChapter(int chapter, int index) {
            return ChapterExistsIn(chapter, index, chapterConfigs);
        }

        private bool ContainsDailyChapter(int chapter, int index) {
            return ChapterExistsIn(chapter, index, DailyChallengeChapters);
        }

        /// <summary>
        /// Returns true only when both the chapter key and the index key are present. The stored
        /// config itself is not examined.
        /// </summary>
        private static bool ChapterExistsIn(int chapter, int index, Dictionary<int, Dictionary<int, ChapterConfig>> configs) {
            Dictionary<int, ChapterConfig> p;
            if (!configs.TryGetValue(chapter, out p)) {
                return false;
            }
            if (!p.ContainsKey(index)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 下一个章节
        /// </summary>
        public bool ChapterNext(int chapter, int index, GameMode mode, out int nextChapter, out int nextIndex) {
            if (mode == GameMode.Daily) {
                return TryGetNextDailyChapter(chapter, index, out nextChapter, out nextIndex);
            }
            return TryGetNextNormalChapter(chapter, index, out nextChapter, out nextIndex);
        }

        /// <summary>
        /// 普通章节下一个
        /// </summary>
        private bool TryGetNextNormalChapter(int chapter, int index, out int nextChapter, out int nextIndex) {
            return TryGetNextChapterIn(chapter, index, chapterConfigs, out nextChapter, out nextIndex);
        }

        /// <summary>
        /// 下一个每日章节
        /// </summary>
        private bool TryGetNextDailyChapter(int chapter, int index, out int nextChapter, out int nextIndex) {
            return TryGetNextChapterIn(chapter, index, DailyChallengeChapters, out nextChapter, out nextIndex);
        }

        /// <summary>
        /// Probes in order (chapter, index+1), then (chapter+1, 0), then (chapter+1, 1), and the
        /// first pair that exists is returned with true. If none exists, the out values are set to
        /// (1, 0) or, when that pair is missing, to (1, 1), and the method returns false. For
        /// example, with chapter 1 holding {1, 2} and chapter 2 holding {0}, starting from (1, 2)
        /// gives (2, 0) and true, and starting from (2, 0) gives (1, 1) and false.
        /// </summary>
        private static bool TryGetNextChapterIn(int chapter, int index, Dictionary<int, Dictionary<int, ChapterConfig>> configs, out int nextChapter, out int nextIndex) {
            nextChapter = chapter;
            nextIndex = index+1;
            if (!ChapterExistsIn(nextChapter, nextIndex, configs)) {
                nextChapter += 1;
                nextIndex = 0;
                if (!ChapterExistsIn(nextChapter, nextIndex, configs)) {
                    nextIndex += 1;
                    if (!ChapterExistsIn(nextChapter, nextIndex, configs)) {
                        nextChapter = 1;
                        nextIndex = 0;
                        if (!ChapterExistsIn(nextChapter, nextIndex, configs)) {
                            nextIndex += 1;
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 章节比较
        /// </summary>
        public int NormalChapterCompare(Chapter src, Chapter dest)
        {
            return CompareChapters(src, dest, chapterConfigs);
        }

        public int DailyChapterCompare(Chapter src, Chapter dest)
        {
            return CompareChapters(src, dest, DailyChallengeChapters);
        }

        /// <summary>
        /// Compares by Upper first, and Lower only breaks ties. For example, (2,0) against (1,5)
        /// gives 1, (2,1) against (2,3) gives -1, and equal pairs give 0.
        /// </summary>
        private static int CompareChapters(Chapter src, Chapter dest, Dictionary<int, Dictionary<int, ChapterConfig>> configs)
        {
            if (src.Upper > dest.Upper) {
                return 1;
            } else if (src.Upper == dest.Upper) {
                if (src.Lower > dest.Lower) {
                    return 1;
                } else if (src.Lower == dest.Lower) {
                    return 0;
                } else {
                    return -1;
                }
            } else {
                return -1;
            }
        }

        /// <summary>
        /// 获得当前章节的下级关卡数
        /// </summary>
        public int GetChapterLowerCount(int chapter, GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetDailyChapterLowerCount(chapter);
            } else {
                return GetNormalChapterLowerCount(chapter);
            }
        }

        private int GetNormalChapterLowerCount(int chapter) {
            return CountChapterLowers(chapter, chapterConfigs);
        }

        private int GetDailyChapterLowerCount(int chapter) {
            return CountChapterLowers(chapter, DailyChallengeChapters);
        }

        /// <summary>
        /// Counts indices one by one from 0 and stops at the first gap. Indices {0, 1, 3} give 2,
        /// and a chapter whose indices start at 1 gives 0.
        /// </summary>
        private static int CountChapterLowers(int chapter, Dictionary<int, Dictionary<int, ChapterConfig>> configs) {
            int i = 0;
            while (ChapterExistsIn(chapter, i, configs)) {
                i++;
            }
            return i;
        }

        /// <summary>
        /// 当前地图是否可以开启门
        /// </summary>
        public bool CanOpenCurrentMapDoors() {
            // Returns false when no rooms are loaded or no room is current. A Normal room must be
            // cleared and a Boss room must have a dead boss. Any other room kind can always open.
            if (Maps.RoomConfigs == null) {
                return false;
            }
            if (Maps.CurrentRoomIndex == -1) {
                return false;
            }
            Room mapDef = Maps.CurrentRoom;
            if (mapDef.Kind == MapCellType.Normal) {
                return mapDef.IsCleared();
            }
            else if (mapDef.Kind == MapCellType.Boss) {
                return mapDef.Boss.Dead;
            }
            return true;
        }

        /// <summary>
        /// 当前章节的怪物是否被消灭
        /// </summary>
        public bool IsClearCurChapterMonster() {
            // Uses the same per-room rule as CanOpenCurrentMapDoors, applied to every room, and
            // returns false at the first room that fails. With no rooms, it returns true.
            for(int i = 0; i < Maps.RoomCount; ++i) {
                Room mapDef = Maps.GetRoom(i);
                if (mapDef.Kind == MapCellType.Normal) {
                    if (!mapDef.IsCleared()) {
                        return false;
                    }
                } else if (mapDef.Kind == MapCellType.Boss) {
                    if (!mapDef.Boss.Dead) {
                        return false;
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// 检查当前地图是否已经开启门了
        /// </summary>
        public bool IsCurMapDoorsOpened() {
            var bdef = Maps.CurrentRoom;
            // Goes through each Direction2 value from Left up to, but not including, Max.
            // Directions with no door controller are skipped, and one open door is enough to
            // return true.
            for(Direction2 type = Direction2.Left; type < Direction2.Max; type++) {
                DoorController door = bdef.GetDoor(type).Door;
                if (door && door.IsOpen) {
                    return true;
                }
            }
            return false;
        }

        public bool IsGuideChapter() {
            // Uses the current chapter and CurrentChapterLower together with the game's current
            // mode.
            return GetChapterType(chapterIndex, CurrentChapterLower, GameController.Instance.GameMode) == ChapterType.Guide;
        }

        public ChapterType GetChapterType(int chapter, int index, GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetDailyChapterType(chapter, index);
            }
            return GetNormalChapterType(chapter, index);
        }

        /// <summary>
        /// Indexes the dictionaries directly, so a pair that does not exist throws
        /// KeyNotFoundException. Callers can confirm the pair first with IsChapterExist.
        /// </summary>
        private ChapterType GetNormalChapterType(int chapter, int index) {
            return chapterConfigs[chapter][index].ChapterType;
        }
        
        private ChapterType GetDailyChapterType(int chapter, int index) {
            return DailyChallengeChapters[chapter][index].ChapterType;
        }

        public ChapterConfig GetCurChapterConfig(GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetCurrentDailyChapterConfig();
            }
            return GetCurrentNormalChapterConfig();
        }

        private ChapterConfig GetCurrentNormalChapterConfig() {
            // Uses ChapterIndex and RegionIndex as keys, and, like the other direct lookups,
            // throws when either key is missing.
            return chapterConfigs[ChapterIndex][RegionIndex];
        }

        private ChapterConfig GetCurrentDailyChapterConfig() {
            return DailyChallengeChapters[ChapterIndex][RegionIndex];
        }

        public ChapterConfig GetChapterConfig(int chapter, int index, GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetDailyChapterConfig(chapter, index);
            }
            return GetNormalChapterConfig(chapter, index);
        }

        private ChapterConfig GetNormalChapterConfig(int chapter, int index) {
            // Throws on a missing pair in the same way as the other direct lookups, whereas
            // ChapterExistsIn returns false.
            return chapterConfigs[chapter][index];
        }
        
        private ChapterConfig GetDailyChapterConfig(int chapter, int index) {
            return DailyChallengeChapters[chapter][index];
        }

        public Dictionary<int, Dictionary<int, ChapterConfig>> GetChapterConfigs(GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetDailyChapterConfigs();
            }
            return GetNormalChapterConfigs();
        }

        private Dictionary<int, Dictionary<int, ChapterConfig>> GetNormalChapterConfigs() {
            // Returns the live table and not a copy, so changes made by callers affect every later
            // query.
            return chapterConfigs;
        }
        
        private Dictionary<int, Dictionary<int, ChapterConfig>> GetDailyChapterConfigs() {
            return DailyChallengeChapters;
        }

        public ChapterType CurChapterType(GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetCurrentDailyChapterType();
            }
            return GetCurrentNormalChapterType();
        }

        private ChapterType GetCurrentNormalChapterType() {
            // Chapter 0, index 0 always reports Basement without a lookup, so that pair does not
            // need an entry in chapterConfigs. The daily variant has no such special case.
            if (chapterIndex == 0 && CurrentChapterLower == 0) {
                return ChapterType.Basement;
            } else {
                return chapterConfigs[chapterIndex][CurrentChapterLower].ChapterType;
            }
        }
        
        private ChapterType GetCurrentDailyChapterType() {
            return DailyChallengeChapters[chapterIndex][CurrentChapterLower].ChapterType;
        }

        /// <summary>
        /// 返回当前章节的不同区域怪物组合
        /// </summary>
        /// <param name="regionCount">返回区域个数</param>
        /// <param name="type">难度类型</param>
        /// <param name="mapSizeLevel">地图大小等级</param>
        /// <returns>返回一个List，里面包含n个List，每个里面都是Monster_Spawn_Struct列表</returns>
        public List<List<Monster_Spawn_Struct>> RandSelectMonsterSpawnInfo(int regionCount, MonsterType type = MonsterType.Normal, MapSize mapSizeLevel = MapSize.Medium) {
            // Passes the current chapter and CurrentChapterLower to RandomGetChapter_Monsters.
            return RandomGetChapter_Monsters(chapterIndex, CurrentChapterLower, regionCount, type, mapSizeLevel);
        }

        public RegionDef GetChapter_Region(int ChapterId, GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetDailyRegion(ChapterId);
            }
            return GetNormalRegion(ChapterId);
        }

        private RegionDef GetNormalRegion(int ChapterId) {
            // Uses the chapter id directly as the key into regionDefs, and the daily variant does
            // the same with DailyChallengeRegions.
            return regionDefs[ChapterId];
        }

        private RegionDef GetDailyRegion(int ChapterId) {
            return DailyChallengeRegions[ChapterId];
        }

        public List<int> GetChapterMapPrefabIndices(int chapter, int index, MapSize mapSize, GameMode mode) {
            if (mode == GameMode.Daily) {
                return GetDailyMapPrefabIndices(chapter, index, mapSize);
            }
            return GetNormalMapPrefabIndices(chapter, index, mapSize);
        }

        private List<int> GetNormalMapPrefabIndices(int chapter, int index, MapSize mapSize) {
            return LookupMapPrefabIndices(chapter, index, mapSize, ChapterRouteTable);
        }
        
        private List<int> GetDailyMapPrefabIndices(int chapter, int index, MapSize mapSize) {
            return LookupMapPrefabIndices(chapter, index, mapSize, DailyChallengeRoutes);
        }

        /// <summary>
        /// Looks up the table by chapter, then index, then map size, and returns null if any key is
        /// missing. A found list is returned as stored, so callers that change it change the route
        /// table.
        /// </summary>
        private static List<int> LookupMapPrefabIndices(int chapter, int index, MapSize mapSize, Dictionary<int, Dictionary<int, Dictionary<MapSize, List<int>>>> configs) {
            Dictionary<int, Dictionary<MapSize, List<int>>> q;
            if (!configs.TryGetValue(chapter, out q)) {
                return null;
            }
            Dictionary<MapSize, List<int>> a;
            if (!q.TryGetValue(index, out a)) {
                return null;
            }
            List<int> l;
            if (a.TryGetValue(mapSize, out l)) {
                return l;
            }
            return null;
        }

        /// <summary>
        /// Reads MapSizeProbabilities by chapter, index, monster type and map size, and returns 0
        /// if any key is missing.
        /// </summary>
        public float GetChapterMapSizeProbs(int chapter, int index, MonsterType type, MapSize mapSize = MapSize.Medium) {
            Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, float>>> lv1dict;
            if (!MapSizeProbabilities.TryGetValue(chapter, out lv1dict)) {
                return 0;
            }
            Dictionary<MonsterType, Dictionary<MapSize, float>> lv2dict;
            if (!lv1dict.TryGetValue(index, out lv2dict)) {
                return 0;
            }
            Dictionary<MapSize, float> lv3dict;
            if (!lv2dict.TryGetValue(type, out lv3dict)) {
                return 0;
            }
            float strength;
            if (!lv3dict.TryGetValue(mapSize, out strength)) {
                return 0;
            }
            return strength;
        }
    }
}
