/*
 * Finds map chains and route links, looks up chapter strength tables, and decides whether the
 * current stage is the final one. Nested state classes carry the arguments for loading a daily
 * random map, a guide map or the basement. Each loader resets isClearing, sets the chapter
 * indices, clears Maps and rebuilds Maps.RoomConfigs. It then runs MapSystem's linking,
 * instantiation and spawning steps in a fixed order and finally resolves its promise. The static
 * MapEventHandlers instance supplies cached delegates for teleport and tarot events that these
 * loaders attach.
 */
using Rebellion.AssetBundles;
using CreativeSpore.SuperTilemapEditor;
using Promises;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using System;
using KVLib;

namespace Rebellion {
public partial class MapSystem : MonoBehaviour {
    [HideInInspector]
    public MapLayout Maps = new MapLayout();
    private Collider2D[] OverlapBuffer = new Collider2D[10];
    /// <summary>
    /// Used by the basement debug layout to drop weapons, abilities and ornaments at set positions.
    /// </summary>
    public readonly DropSpawner DropItemManager = new DropSpawner();
    /// <summary>
    /// Maps a map index to a child index of CurrentRouteNode; GetNextRoute and MapToRoute both read
    /// it.
    /// </summary>
    private Dictionary<int, int> NextRouteMap = new Dictionary<int, int>();
    private Dictionary<RouteType, int> appearRoutes = new Dictionary<RouteType, int>();
    /// <summary>
    /// Keyed first by config key, then by entrance direction; each value is a list of candidate
    /// chains, and each chain is an ordered list of room configs.
    /// </summary>
    private Dictionary<string, Dictionary<Direction2, List<List<MapConfigStructSerializable>>>> mapChainsByKey = new Dictionary<string, Dictionary<Direction2, List<List<MapConfigStructSerializable>>>>();
    public MapSystem() { }
    /// <summary>
    /// Walks four nested dictionaries in order: chapter, stage, monster type, map size. It returns
    /// null as soon as any level has no entry. The casts on type and msType do not change the
    /// values.
    /// </summary>
    public Chapter_MapSize_Strength GetChapterStrength(int chapter,int stage , MonsterType type = MonsterType.Normal, MapSize msType = MapSize.Medium)
    {
        if(!this.chapterStrengths.TryGetValue(chapter, out var typeDict))
        {
            return null;
        }
        if (!typeDict.TryGetValue(stage, out var level_Strengths))
        {
            return null;
        }
        if (!level_Strengths.TryGetValue((MonsterType)type, out var msDict))
        {
            return null;
        }
        if (!msDict.TryGetValue((MapSize)msType, out var strength))
        {
            return null;
        }
        return strength;
    }
    /// <summary>
    /// An index below 1 picks uniformly among every chain for the key and entrance. Otherwise only
    /// chains whose room count equals the index are kept; for example, 3 keeps only three-room
    /// chains, and one of those is picked at random.
    /// </summary>
    public List<MapConfigStructSerializable> RandomGetMapChain(string ConfigKey,Direction2 entrance, int _MapChainConfigIndex = -1)
    {
        var configList = GetMapChains(ConfigKey, entrance);
        if (configList!=null && configList.Count > 0)
        {
            if (_MapChainConfigIndex < 1)
            {
                int index = Random.Range(0, configList.Count);
                return configList[index];
            }
            else
            {
                List<List<MapConfigStructSerializable>> cList = configList.FindAll(h=> h.Count == _MapChainConfigIndex);
                int index = Random.Range(0, cList.Count);
                return cList[index];
            }

        }
        // Reached when the key or entrance has no entry, or when the candidate list is empty.
        return null;
    }
    private List<List<MapConfigStructSerializable>> GetMapChains(string ConfigKey, Direction2 entrance)
    {
        if (mapChainsByKey.TryGetValue(ConfigKey, out var dic))
        {
            if (dic.TryGetValue(entrance, out var list))
            {
                return list;
            }
        }    
        return null;
    }
    /// <summary>
    /// Returns null when there is no current route node, when that node is a leaf, or when
    /// currentMap has no entry in NextRouteMap.
    /// </summary>
    public MapDefinition GetNextRoute(int currentMap)    {
        if (CurrentRouteNode != null&&!CurrentRouteNode.IsLeaf && NextRouteMap.TryGetValue(currentMap, out int nodeIndex)) {
            return CurrentRouteNode[nodeIndex].Value;
        }
        return null;
    }
    public bool MapToRoute(int mapIndex, out int nodeIndex)    {
        return NextRouteMap.TryGetValue(mapIndex, out nodeIndex);
    }
    public struct ChildLink
    {
        public int Column;
        public int Row;
        public ChildLink(int _column, int _row)
        {
            this.Column = _column;
            this.Row = _row;
        }

    }

    /// <summary>
    /// Scans the room's doors from Left up to End and returns the SlotId of the first door whose
    /// TargetMapId equals inLinkIndex. The value -1 is both the "no input" sentinel and the "not
    /// found" result.
    /// </summary>
    public int GetLinkByMapIndex(int curMapIndex, int inLinkIndex)    {
        if (curMapIndex == -1 || inLinkIndex == -1)        {
            return -1;
        }
        Room map = Maps.GetRoom(curMapIndex);
        for (Direction2 line = Direction2.Left; line < Direction2.End; ++line)        {
            ExitPoint mapLinker = map.GetDoor(line);
            if (mapLinker.TargetMapId == inLinkIndex) {
                return mapLinker.SlotId;
            }
        }
        return -1;
    }

    /// <summary>
    /// Daily mode uses the daily final-stage rule; every other mode uses the standard chapter rule.
    /// </summary>
    public bool IsLastChapter(GameMode levelType) {
        return levelType == GameMode.Daily ? IsDailyFinalStage() : IsFinalStandardChapter();
    }
    /// <summary>
    /// When the medal check passes, the last stage is chapter 4, region 5. Otherwise it is chapter
    /// 3, region 5. Any other pair returns false.
    /// </summary>
    private bool IsFinalStandardChapter()
    {
        bool isHardLevel = ModuleLocator.Get<PlayerData>().IsMedalFortyAwarded();
        if (isHardLevel)
        {
            int h_ChapterGoalCount = 4;
            int h_stageGoalCount = 5;
            if (ChapterIndex == h_ChapterGoalCount && RegionIndex == h_stageGoalCount)
            {
                return true;
            }
        }
        else
        {
            int ChapterGoalCount = 3;
            int stageGoalCount = 5;
            if (ChapterIndex == ChapterGoalCount && RegionIndex == stageGoalCount)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// The daily run ends at chapterIndex 3 with CurrentChapterLower equal to 1.
    /// </summary>
    private bool IsDailyFinalStage()
    {
        int ChapterGoalCount = 3;
        int stageGoalCount = 1;
        if (chapterIndex == ChapterGoalCount && CurrentChapterLower== stageGoalCount)
        {
            return true;
        }
        return false;
    }
    private int[][] chapterRouteIds = new int[2][];
    private int[] chapterRouteCounts = new int[2];
    private int[][] groupConnections = new int[2][];
    private int[] groupConnectionCounts = new int[2];
    private readonly List<SpriteRenderer> FogRenderers = new List<SpriteRenderer>();
    private readonly Stack<SpriteRenderer> FogPool = new Stack<SpriteRenderer>();

    /// <summary>
    /// Holds the room and owning MapSystem that UpdateDoorGrid needs.
    /// </summary>
    private sealed class DoorOpenState {
        public Room map;
        public MapSystem owner;

        /// <summary>
        /// For each door of the room whose SourceMapId is a valid room index, marks that door's
        /// bounds as Space in the grid. It also marks the matching door of the source room as
        /// Space. After the loop it starts the statistics and progress saves.
        /// </summary>
        internal void UpdateDoorGrid() {
            for (Direction2 i = Direction2.Left; i != Direction2.End; ++i) {
                ExitPoint mapLinker = map.GetDoor(i);
                if (owner.Maps.IsValidRoomIndex(mapLinker.SourceMapId)) {
                    if (mapLinker.Door) {
                        owner.UpdateMapGridInfo(mapLinker.Door.Bounds, CellGrid.CellState.Space);
                    }

                    Room mapSrc = owner.Maps.GetRoom(mapLinker.SourceMapId);
                    // The source room's door is cleared only when that room has a tilemap and is
                    // not a horizontal or vertical pass.
                    if (mapSrc.Tilemap && mapSrc.Kind != MapCellType.Hori_Pass && mapSrc.Kind != MapCellType.Vert_Pass) {
                        // The source room's door on the opposite side faces back into this room;
                        // for example, this room's Left door pairs with the source room's Right
                        // door.
                        DoorController oppositeDoor = mapSrc.GetDoor(ExitPoint.Opposite(i)).Door;
                        if (oppositeDoor) {
                            owner.UpdateMapGridInfo(oppositeDoor.Bounds, CellGrid.CellState.Space);
                        }
                    }
                }
            }

            ModuleLocator.Get<GameStatistics>().SaveAsync();
            ModuleLocator.Get<ProgressStore>().StartBackgroundSave();
        }
    }

    /// <summary>
    /// Captures the arguments for LoadRandomMap so the load can run later with chapter, level,
    /// entry side and promise already bound.
    /// </summary>
    private sealed class DailyMapLoadState {
        public MapSystem owner;
        public int chapter;
        public int level;
        public Direction2 entryDirection;
        public Promise2<bool> completion;

        internal void LoadRandomMap()
        {
            // Resets the owner's state before Maps is cleared, so the rooms built below start from
            // an empty layout.
            owner.isClearing = false;
            owner.ChapterIndex = chapter;
            owner.RegionIndex = level;
            owner.Maps.ClearAll();

            List<Direction2> _exits = new List<Direction2>(1);
            // With no Exits on the route node, any direction other than the entry side and Bottom
            // is a candidate. With Exits, a direction must also appear in that array. For example,
            // entry Left and Exits {Right, Top, Bottom} leaves Right and Top.
            if (owner.CurrentRouteNode.Value.Exits == null)
            {
                for (Direction2 line = Direction2.Left; line < Direction2.End; ++line)
                {
                    if (line != entryDirection && line != Direction2.Bottom)
                    {
                        _exits.Add(line);
                    }
                }
            }
            else
            {
                for (Direction2 line = Direction2.Left; line < Direction2.End; ++line)
                {
                    if (line != entryDirection && line != Direction2.Bottom && System.Array.Exists(owner.CurrentRouteNode.Value.Exits, exit => exit == line))
                    {
                        _exits.Add(line);
                    }
                }
            }

            // One UnlockIds entry is picked at random. RandomGetMapChain uses it as the required
            // chain length, and a value below 1 means any length.
            var _MapChainConfigIndex = owner.CurrentRouteNode.Value.UnlockIds[UnityEngine.Random.Range(0, owner.CurrentRouteNode.Value.UnlockIds.Length)];
            List<MapConfigStructSerializable> _Configs;
            // An empty Scene falls back to the "normal_map" chain key. Either way, the entrance
            // passed on is one of the candidate exits chosen at random.
            if (string.IsNullOrEmpty(owner.CurrentRouteNode.Value.Scene))
            {
                _Configs = owner.RandomGetMapChain("normal_map", _exits[Random.Range(0, _exits.Count)], _MapChainConfigIndex);
            }
            else
            {
                _Configs = owner.RandomGetMapChain(owner.CurrentRouteNode.Value.Scene, _exits[Random.Range(0, _exits.Count)], _MapChainConfigIndex);
            }
            MapLayout managermaps = owner.Maps;
            managermaps.RoomConfigs = new List<Room>(_Configs.Count);

            for (int i = 0; i < _Configs.Count; ++i)
            {
                Room configInMem = MapConfigStructSerializable.ToRoom(_Configs[i]);
                // Every room in a daily chain is given exactly 2 enemies, whatever the config
                // held.
                configInMem.EnemyCount = 2;
                managermaps.RoomConfigs.Add(configInMem);
            }

            // These steps run in this order on the RoomConfigs list built above. Linking comes
            // first; an exit node is added at room 0 on the entry side for every chapter except 1.
            // Node kinds are then assigned, prefabs are loaded from the chapter's bundle, rooms
            // are named and instantiated, and cells are processed. Linked items, map items and
            // scene objects are spawned last.
            owner.LinkAdjacentCells();

            if (chapter != 1)        {
                owner.CreateExitNode(0, entryDirection, false);
            }

            owner.AssignNodeKinds();
            // The bundle path is MAPBUNDLEFILENAME followed by the chapter number; chapter 2 gives
            // MAPBUNDLEFILENAME + "2".
            var mapbundlepath = $"{MAPBUNDLEFILENAME}{chapter}";
            owner.LoadLinkPrefabs(mapbundlepath);
            owner.AssignMapNames();
            owner.InstantiateMaps(mapbundlepath);
            owner.ProcessCells();
            owner.SpawnLinkedItems();
            owner.SpawnMapItems();
            owner.GetComponent<MapOjbectsSpawner>().SpawnObjects();
            // The promise is resolved only after every step above has returned.
            completion.Resolve(true);
        }
    }

    /// <summary>
    /// Carries the arguments for LoadGuideMap2, which builds the guide layout from a named config
    /// asset instead of a random chain.
    /// </summary>
    private sealed class GuideMapLoadState {
        public MapSystem owner;
        public int chapter;
        public int level;
        public string mapConfigName;
        public Promise2<bool> completion;

        internal void LoadGuideMap2() {
            owner.isClearing = false;
            owner.ChapterIndex = chapter;
            owner.RegionIndex = level;
            owner.Maps.ClearAll();

            Room mapInMem;
            MapLayout managermaps = owner.Maps;
            // The room list comes from the MapEditor component on the asset named mapConfigName in
            // the "mapconfig" bundle.
            GameObject guideMapObj = AssetBundleManager.LoadAsset<GameObject>("mapconfig", mapConfigName);
            MapConfigStructSerializable[] guideRoom = guideMapObj.GetComponent<MapEditor>().MapList;
            managermaps.RoomConfigs = new List<Room>(guideRoom.Length);

            for (int i = 0; i < guideRoom.Length; ++i)
            {
                mapInMem = MapConfigStructSerializable.ToRoom(guideRoom[i]);
                // Guide rooms are set to hold no enemies.
                mapInMem.EnemyCount = 0;
                managermaps.RoomConfigs.Add(mapInMem);
            }

            owner.LinkAdjacentCells();

            // Here routes are built with BuildRoutes; the exit node and node kind steps of the
            // daily load are not run. Prefabs and instances come from the "guide" bundle path.
            owner.BuildRoutes();

            var mapbundlepath = "guide";
            owner.LoadLinkPrefabs(mapbundlepath);
            owner.InstantiateMaps(mapbundlepath);

            // The first portal of each Destination room is hooked so that teleporting through it
            // returns the player to the basement.
            foreach(var item in managermaps.RoomConfigs)
            {
                if (item.Kind == MapCellType.Destination)
                {
                    // The delegate is created once and stored in the static field. Later loads
                    // reuse that same instance rather than creating a new one.
                    item.GetPortals(true)[0].TeleportEvent += MapEventHandlers.teleportHandler ?? (MapEventHandlers.teleportHandler = MapEventHandlers.handlers.ReturnToBasement);
                }
            }
            completion.Resolve(true);
        }
    }

    /// <summary>
    /// Has one static instance, handlers, whose methods supply the cached static delegates declared
    /// below.
    /// </summary>
    [Serializable]
    private sealed class MapEventHandlers {
        public static Action <UnitController> teleportHandler;
        public static Action <UnitController, TarotController> tarotHandler;
        public static TreeNode<MapDefinition>.ValuePredicate routeSelectedHandler;
        public static TreeNode<MapDefinition>.ValuePredicate routeRemovedHandler;

        public MapEventHandlers()
        {
        }

        public static readonly MapEventHandlers handlers = new MapEventHandlers();

        /// <summary>
        /// Despawns the hero's controller object if a hero exists and stops the camera from
        /// following it. It then unloads the guide canvas, empties both weapon slots, hides the
        /// gold and soul display, loads the basement and moves the camera to the origin.
        /// </summary>
        internal void ReturnToBasement (UnitController unit) {
            Unit2 playerManager = GameController.Instance.HeroEntity;
            if (playerManager != null) {
                TrashMan.despawn(playerManager.GetController().gameObject);
            }

            CameraController cameraController = CameraController.Instance;
            cameraController.FollowTarget = null;
            GameController.Instance.UnloadGameGuideCanvas();
            GameUI.Instance.Weapon1 = null;
            GameUI.Instance.Weapon2 = null;
            GameUI.Instance.ChangeShowGoldAndSoul(false);
            GameController.Instance.LoadBasement();
            cameraController.MoveTo(Vector2.zero);
        }

        /// <summary>
        /// Attached to tarot cards placed in debug mode; a purchased card is hidden over 1.5
        /// seconds.
        /// </summary>
        internal void HideTarot (UnitController unit, TarotController tarot) {
            tarot.Hide(1.5f);
        }

        /// <summary>
        /// Logs the route title and returns true.
        /// </summary>
        internal bool LogRouteSelected (MapDefinition route) {
            Debug.Log(route.Title);
            return true;
        }

        /// <summary>
        /// Same as LogRouteSelected: logs the title and returns true.
        /// </summary>
        internal bool LogRouteRemoved (MapDefinition route) {
            Debug.Log(route.Title);
            return true;
        }
    }

    /// <summary>
    /// Builds a one-room layout from the given basement tilemap and resolves completion at the end.
    /// </summary>
    private sealed class BasementLoadContext {
        public MapSystem owner;
        public TilemapGroup basementTilemap;
        public Promise completion;

        internal void LoadBasement2() {
            owner.isClearing = false;
            // The basement counts as chapter 0, lower index 0.
            owner.chapterIndex = 0;
            owner.CurrentChapterLower = 0;
            owner.Maps.ClearAll();

            owner.Maps.RoomConfigs = new List<Room>(1);

            Room mapInMem = new Room();
            mapInMem.Label = "basement";
            mapInMem.Tilemap = basementTilemap;
            mapInMem.EnemyCount = 0;
            mapInMem.Description = basementTilemap.name;
            mapInMem.Weight = UnityEngine.Random.Range(0f, 1f);
            // The room's layout is the bounds of the tilemap named GROUND inside the basement
            // group.
            mapInMem.Layout = CalcMapBounds(basementTilemap.FindTilemapByName(GROUND));
            owner.Maps.RoomConfigs.Add(mapInMem);
            // The basement is the only room, so it becomes current before the grid and camera
            // bounds are computed from it.
            owner.Maps.CurrentRoomIndex = 0;

            // The grid bounds are computed before the camera bounds are updated.
            owner.ComputeGridBounds();

            owner.UpdateCameraBounds();

            MiniMap.Instance.ClearMiniMap();

            // debug
            if (GameConfig.DebugMode) {
                var mapRect = mapInMem.WorldBounds;
                var interval = 1.7f;
                var baseX = mapRect.min.x - 5f;
                float baseY = mapRect.min.x + 60;

                {
                    // drop all weapons
                    var allWeapons = ConfigManager.Instance.AllWeaponDatas();
                    // Weapons are grouped by category. categoryList records each category once,
                    // and sorting it puts the rows in ascending category order.
                    var categorydic = new Dictionary<int, List<WeaponData>>();
                    List<int> categoryList = new List<int>();
                    foreach (var w in allWeapons) {
                        List<WeaponData> weaponCategoryList;
                        if (!categorydic.TryGetValue(w.Category, out weaponCategoryList)) {
                            categoryList.Add(w.Category);
                            weaponCategoryList = new List<WeaponData>();
                            categorydic.Add(w.Category, weaponCategoryList);
                        }
                        weaponCategoryList.Add(w);
                    }
                    categoryList.Sort();
                    var weaponPos = new Vector2(baseX, baseY);
                    for (int i = 0; i < categoryList.Count; i++) {
                        if (categorydic.TryGetValue(categoryList[i], out var weaponCategoryList2)) {
                            for (int ui = 0; ui < weaponCategoryList2.Count; ui++) {
                                // Each category forms a row that runs leftward in steps of 1.7,
                                // and each new row is one interval lower. The third weapon of a
                                // row (ui = 2) sits 3.4 to the left of baseX.
                                var pos = weaponPos - new Vector2(ui * interval, 0);
                                var w = weaponCategoryList2[ui];
                                int slotCount = ConfigManager.Instance.CalcWeaponSlotCount(owner.chapterIndex, false);
                                owner.DropItemManager.DropWeapon(w.Id, 1, slotCount, pos, Vector2.zero);
                                // baseY follows the lowest row placed, so the next block starts
                                // below all the weapons.
                                if (pos.y < baseY) {
                                    baseY = pos.y;
                                }
                            }
                        }
                        weaponPos += new Vector2(0, -interval);
                    }

                    {
                        baseY -= interval * 3;
                        Dictionary<string, KeyValue>.KeyCollection abilityNames = ConfigManager.Instance.GetAbilities("Item/rand_abilities").Keys;
                        var pos = new Vector2(baseX, baseY);
                        int colCount = 20;
                        int i = 0;
                        foreach (var name in abilityNames) {
                            // The grid is 20 columns wide. Item i = 23 lands in column 3 of row 1,
                            // at offset (-5.1, -1.7).
                            var curpos = pos + new Vector2(-(i % colCount) * interval, -(i / colCount) * interval);

                            owner.DropItemManager.DropAbility(curpos, ConfigManager.Instance.GetRandomItemAbilityId(name), Vector3.zero, false);
                            i++;
                            if (curpos.y < baseY) {
                                baseY = curpos.y;
                            }
                        }
                    }

                    {
                        baseY -= interval * 3;
                        List<OrnamentData> names = ConfigManager.Instance.GetAllOrnamentData();
                        var pos = new Vector2(baseX, baseY);
                        int colCount = 20;
                        int i = 0;
                        foreach (var name in names) {
                            var curpos = pos + new Vector2(-(i % colCount) * interval, -(i / colCount) * interval);
                            owner.DropItemManager.DropOrnament((Vector3)curpos, name.Id, Vector3.zero);
                            i++;
                            if (curpos.y < baseY) {
                                baseY = curpos.y;
                            }
                        }
                    }

                    {
                        baseY -= interval * 3;
                        Dictionary<string, KeyValue>.KeyCollection names = ConfigManager.Instance.GetAbilities("Tarot/tarot_abilities").Keys;
                        var pos = new Vector2(baseX, baseY);
                        int colCount = 20;
                        int i = 0;
                        GameObject tarotPrefab = AssetBundleManager.LoadAsset<GameObject>( "item/Tarot" );
                        foreach (var name in names) {
                            // Tarot cards use twice the spacing of the other grids, so the offset
                            // for i = 1 is (-3.4, 0).
                            var curpos = pos + new Vector2(-(i % colCount) * interval * 2f, -(i / colCount) * interval * 2f);
                            GameObject obj = GameObject.Instantiate(tarotPrefab);
                            obj.transform.parent = owner.MapParent.transform;
                            obj.transform.position = curpos;
                            TarotController controller = obj.GetComponent<TarotController>();
                            // Each debug card is placed face up, costs nothing and carries the
                            // ability name as its id. Buying it runs the shared HideTarot
                            // delegate.
                            controller.back = false;
                            controller.Price = 0;
                            string abilityName = name;
                            controller.AbilityId = abilityName;
                            controller.OnTarotPurchased += MapEventHandlers.tarotHandler ?? (MapEventHandlers.tarotHandler = MapEventHandlers.handlers.HideTarot);
                            i++;
                            if (curpos.y < baseY) {
                                baseY = curpos.y;
                            }
                        }
                    }
                }
            }

            // Resolved after the room, bounds, minimap reset and any debug items are in place.
            completion.Resolve();
        }
    }

    private sealed partial class ChapterLoadContext {
        public float LastTime;
        public MapSystem Owner;
        public int ChapterIndex;
        public int NodeIndex;
        public Direction2 ExcludedDirection;
        public Promise2<bool> Completion;
    }
}
}
