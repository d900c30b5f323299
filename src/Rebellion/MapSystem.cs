/*
 * Loads chapter and map configuration from asset bundles and JSON tables into nested lookup
 * dictionaries, and tracks which room of the generated layout the player is in.
 * LoadMapSystemConfig has to run before the daily-challenge and guide map loaders, because those
 * check the chapter tables first. StartEnterMap picks the first room and sets isClearing. Only
 * after that does Update run its per-frame work: it hides tilemaps and room groups outside the
 * camera view, computes fog weights for nearby passage rooms, and ticks the theme controller. Door
 * opening and closing return promises that resolve once the door animations finish; closing also
 * writes door bounds into the cell grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreSystem.UI;
using Promises;
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.Profiling;
using Random = UnityEngine.Random;

namespace Rebellion {
public partial class MapSystem : MonoBehaviour {
  /// <summary>
  /// Awake assigns this and OnDestroy clears it, so it holds only the most recently awoken
  /// component; Instance2 is the public read-only view of it.
  /// </summary>
  static MapSystem Instance;

  public const string GROUND = "background"; // 底部
  public const string MAPBUNDLEFILENAME = "chapter_"; // 地图资源
  public const string CHAPTERCONFIGBUNDLEFILENAME = "chapterconfig"; // 地图配置资源名,全局仅有一份
  public const string DOOR = "Door";

  public GameObject MapParent;

  /// <summary>
  /// Keyed by ChapterUpper, then ChapterLower; filled in LoadMapSystemConfig, where a repeated
  /// lower key under the same upper key throws from Dictionary.Add.
  /// </summary>
  Dictionary<int, Dictionary<int, ChapterConfig>> chapterConfigs;

  public static MapSystem Instance2 => Instance;

  /// <summary>
  /// Chapter[0] -&gt; Chapter[1] -&gt; size -&gt; prefab indices; JSON rows with the same three
  /// keys have their index lists concatenated.
  /// </summary>
  Dictionary<int, Dictionary<int, Dictionary<MapSize, List<int>>>> ChapterRouteTable;

  Dictionary<int, Dictionary<int, Dictionary<MonsterType, List<string>>>> NormalMonsterNames;
  /// <summary>
  /// Keyed like ChapterRouteTable plus monster type; for a repeated key the first row's probability
  /// is kept and later rows are ignored.
  /// </summary>
  Dictionary<int, Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, float>>>> MapSizeProbabilities;
  /// <summary>
  /// Same key layout and first-row-wins rule as MapSizeProbabilities, but stores the whole strength
  /// row.
  /// </summary>
  Dictionary<int, Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, Chapter_MapSize_Strength>>>> chapterStrengths;

  /// <summary>
  /// mosnterspawn表数据
  /// </summary>
  Dictionary<string, Monster_Spawn_Struct> MonstersByName;

  /// <summary>
  /// Keyed by Chapter through the indexer, so a later row with the same chapter overwrites an
  /// earlier one.
  /// </summary>
  Dictionary<int, RegionDef> regionDefs;

  MapChainConfig mapChainConfig;
  public int ChapterIndex {
    get => chapterIndex;
    set => chapterIndex = value;
  }
  int chapterIndex;

  /// <summary>
  /// RegionIndex reads and writes the CurrentChapterLower field directly.
  /// </summary>
  public int RegionIndex {
    get => CurrentChapterLower;
    set => CurrentChapterLower = value;
  }
  int CurrentChapterLower;

  public int StageIndex {
    get => stageIndex;
    set => stageIndex = value;
  }
  int stageIndex;

  public LayerMask MapColliderLayer;
  /// <summary>
  /// Built in Awake to ignore triggers and match only MapColliderLayer, so the layer mask must be
  /// set before Awake runs.
  /// </summary>
  ContactFilter2D ObstacleFilter;

  public CellGrid Layout => Maps.Grid;

  /// <summary>
  /// 大世界大小
  /// </summary>
  public BoxCollider MapCollider {
    get => mapCollider;
    set => mapCollider = value;
  }
  BoxCollider mapCollider;

  /// <summary>
  /// True once StartEnterMap has run; Update returns immediately until then.
  /// </summary>
  public bool IsEntering => isClearing;
  bool isClearing;

  MapStep activeThemeController;

  public Dictionary<int, int> RouteLengths => NextRouteMap;

  /// <summary>
  /// Null when no route node is current.
  /// </summary>
  public MapDefinition CurrentUnit => CurrentRouteNode != null ? CurrentRouteNode.Value : null;
  public TreeNode<MapDefinition> CurrentHolder => CurrentRouteNode;
  public TreeNode<MapDefinition> StartHolder => RouteRoot;
  TreeNode<MapDefinition> CurrentRouteNode;
  TreeNode<MapDefinition> RouteRoot;

  MapCellType[] insertTestMaps;

  public bool OpenTestRoute;

  Dictionary<int, Dictionary<int, ChapterConfig>> DailyChallengeChapters;
  Dictionary<int, Dictionary<int, Dictionary<MapSize, List<int>>>> DailyChallengeRoutes;
  Dictionary<int, RegionDef> DailyChallengeRegions;


  void Awake()
  {
    // MapParent must carry a BoxCollider; if it does not, the layer assignment on the next line
    // fails.
    mapCollider = MapParent.GetComponent<BoxCollider>();
    mapCollider.gameObject.layer = GameLayers.ObjectLayer;

    Instance = this;

    ObstacleFilter = new ContactFilter2D();
    ObstacleFilter.useTriggers = false;
    ObstacleFilter.useLayerMask = true;
    ObstacleFilter.SetLayerMask(MapColliderLayer);

    DropItemManager.DropRoot = MapParent.transform;
    // Replaces global gravity with a +z vector of length 50, which affects every Rigidbody in the
    // scene, not only map objects.
    Physics.gravity = new UnityEngine.Vector3(0, 0f, 50f);
    DropItemManager.BuildCoinDenominations();
  }

  void OnDestroy()
  {
    Instance = null;
  }

  // Use this for initialization
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {
    // Culling, fog and theme updates all wait for StartEnterMap.
    if (!isClearing) return;

    // Each room config's tilemap and its units are enabled only while their bounds overlap the
    // camera's ground rectangle.
    var camera_rect = CameraController.Instance.GetCameraLookAtGroundRect(0f);
    foreach (var i in Maps.RoomConfigs)
    {
      if (i.Tilemap)
      {
        var r = i.WorldBounds;
        r.yMax += Layout.CellSize.y * 2; // 由于地面会遮挡住墙，因此额外扩大高度
        var active = camera_rect.Overlaps(r);
        i.Tilemap.gameObject.SetActive(active);
        i.UnitsActive = active;
      }
    }

    if (Maps.Rooms != null)
    {
      for (int i = 0; i < Maps.Rooms.Length; ++i)
      {
        var g = Maps.Rooms[i];
        if (g.TargetGroup)
        {
          var r = g.AreaRect;
          // Room target groups are extended by the same two cells as the tilemaps, so walls stay
          // visible at the top edge.
          r.yMax += Layout.CellSize.y * 2;
          var active = camera_rect.Overlaps(r);
          g.TargetGroup.gameObject.SetActive(active);
        }
      }
    }

    // 设置迷雾
    var half_screen_size = Mathf.Sqrt((camera_rect.width * camera_rect.width / 4f) + (camera_rect.height * camera_rect.height / 4f));
    var current_map = Maps.CurrentRoom;

    // 计算出与玩家屏幕交叉的地图，已经其迷雾显示强度
    var need_display_fog_maps = new List<FogEntry>(4);
    // Walks the enum values from Left up to 3, one per side of the current room.
    for(int i = (int)Direction2.Left; i < 4; ++i) {
      // -1 means that side has no connected room.
      var idx = current_map.GetDoorTarget((Direction2)i);
      if(idx != -1) {
        var map = Maps.GetRoomObject(idx);
        var r = map.AreaRect;

        var half_map_size = Mathf.Sqrt((r.width * r.width / 4f) + (r.height * r.height / 4f));
        var none_min_distance = half_map_size + 1; // 浓厚迷雾和稀薄迷雾的距离差是1个Unity单位
        // The fog weight is 1 - (d - max) / (min - max); min and max differ by exactly 1, so this
        // reduces to 1 - (d - max). Example: half screen 9.18 and half map 5 give max 14.18 and
        // min 15.18, so d = 14.68 gives weight 0.5. Distances below max give a weight above 1.
        var minimum_distance = half_screen_size + none_min_distance;
        var maximum_distance = half_screen_size + half_map_size;
        var distance = Vector2.Distance(camera_rect.center, r.center);
        // Only rooms that have a target group and lie closer than minimum_distance get fog.
        if(map.TargetGroup && distance < minimum_distance) {
          // The primary and opposite connections are checked separately, so one map can add two
          // entries, facing opposite directions, when both of its ends are passages.
          var connection_map = Maps.GetRoom(map.PrimaryIndex);
          if(connection_map.Kind == MapCellType.Hori_Pass || connection_map.Kind == MapCellType.Vert_Pass) {
            var strength = 1 - ((distance - maximum_distance) / (minimum_distance - maximum_distance));
            need_display_fog_maps.Add(new FogEntry() {
              Node = map,
              Direction = (Direction2)map.Orientation,
              Weight = strength
            });
          }

          connection_map = Maps.GetRoom(map.OppositeIndex);
          if (connection_map.Kind == MapCellType.Hori_Pass || connection_map.Kind == MapCellType.Vert_Pass) {
            var strength = 1 - ((distance - maximum_distance) / (minimum_distance - maximum_distance));
            need_display_fog_maps.Add(new FogEntry() {
              Node = map,
              Direction = MapLayout.GetOpposite((Direction2)map.Orientation),
              Weight = strength
            });
          }
        }
      }
    }

    // With any entries the fog is synced to them; with none, all map fog is cleared.
    if(need_display_fog_maps.Count > 0) {
      SyncFogs(need_display_fog_maps);
    } else {
      ClearMapFogs();
    }

    // The theme controller is ticked only after the fog has been computed.
    if (activeThemeController != null) {
      activeThemeController.Update();
    }
  }

  /// <summary>
  /// For each side whose connected room (SourceMapId) is valid and allows entry, opens the current
  /// room's door unless the current room is a passage. It also opens the neighbour's opposite door
  /// unless the neighbour is a passage. Only the current-room openings are awaited; once they all
  /// resolve, state.UpdateDoorGrid runs.
  /// </summary>
  public IPromise2 OpenCurrentMapDoors()
  {
    var state = new DoorOpenState();
    state.owner = this;
    var promises = new List<IPromise2>();

    state.map = Maps.CurrentRoom;
    var room = state.map;

    // Unlike the fog loop in Update, this loop runs up to Direction2.End.
    for (int i = (int)Direction2.Left; i != (int)Direction2.End; ++i)
    {
      var exit = room.GetDoor((Direction2)i);
      if (Maps.IsValidRoomIndex(exit.SourceMapId) && Maps.GetRoom(exit.SourceMapId).IsEntryAllowed())
      {
        if (room.Kind != MapCellType.Hori_Pass && room.Kind != MapCellType.Vert_Pass)
        {
          if (exit.Door && !exit.Door.IsOpen)
          {
            promises.Add(exit.Door.OpenTheDoor());
          }
        }

        var neighbour = Maps.GetRoom(exit.SourceMapId);
        // 如果传送门那边的传送门状态还是关闭状态，也同时打开
        if (neighbour.Kind != MapCellType.Hori_Pass && neighbour.Kind != MapCellType.Vert_Pass)
        {
          var neighbourExit = neighbour.GetDoor(ExitPoint.Opposite((Direction2)i));
          if (neighbourExit.Door && !neighbourExit.Door.IsOpen)
          {
            // The neighbour's opening promise is not collected, so the returned promise does not
            // wait for it.
            neighbourExit.Door.OpenTheDoor();
          }
        }
      }
    }

    return Promise.All(promises).Then(() => state.UpdateDoorGrid());
  }

  /// <summary>
  /// Open doors in non-passage rooms are blocked if they have no enterable neighbour, and locked
  /// otherwise. Only the current room's transitions are awaited, but the bounds of every door
  /// touched are marked Fill in the grid right away, before any animation ends.
  /// </summary>
  public IPromise2 CloseCurrentMapDoors()
  {
    var promises = new List<IPromise2>();
    var rects = new List<Rect>();
    var room = Maps.CurrentRoom;
    for (int i = (int)Direction2.Left; i != (int)Direction2.End; ++i)
    {
      var node = room.GetDoor((Direction2)i);
      if (room.Kind != MapCellType.Hori_Pass && room.Kind != MapCellType.Vert_Pass && node.Door && node.Door.IsOpen)
      {
        if (!Maps.IsValidRoomIndex(node.SourceMapId) || !Maps.GetRoom(node.SourceMapId).IsEntryAllowed())
        {
          // 没有连接房间或者未清理，则关闭传送门
          promises.Add(node.Door.BlockTheDoor());
        }
        else
        {
          // 锁门，但是不关传送门
          promises.Add(node.Door.CloseTheDoor());
        }
        // Bounds are recorded for both blocked and locked doors.
        rects.Add(node.Door.Bounds);
      }
    }

    // Repeats the same block/lock rule for every other room, without awaiting those doors.
    for (int i = 0; i < Maps.RoomCount; ++i)
    {
      if (i != Maps.CurrentRoomIndex)
      {
        var r = Maps.GetRoom(i);
        for (int j = (int)Direction2.Left; j != (int)Direction2.End; ++j)
        {
          var node = r.GetDoor((Direction2)j);
          if (r.Kind != MapCellType.Hori_Pass && r.Kind != MapCellType.Vert_Pass && node.Door && node.Door.IsOpen)
          {
            if (!Maps.IsValidRoomIndex(node.SourceMapId) || !Maps.GetRoom(node.SourceMapId).IsEntryAllowed())
            {
              // 没有连接房间或者未清理，则关闭传送门
              node.Door.BlockTheDoor();
            }
            else
            {
              // 锁门，但是不关传送门
              node.Door.CloseTheDoor();
            }
            rects.Add(node.Door.Bounds);
          }
        }
      }
    }

    foreach (var rect in rects)
    {
      UpdateMapGridInfo(rect, CellGrid.CellState.Fill);
    }

    return Promise.All(promises);
  }

  /// <summary>
  /// Looks through room 0's doors for one that has a target but no source and enters that target;
  /// if none is found it enters room 0. Example: if Right has TargetMapId 3 and SourceMapId -1,
  /// room 3 is entered.
  /// </summary>
  public void StartEnterMap()
  {
    isClearing = true;

    var f_idx = 0;
    var f_room = Maps.GetRoom(f_idx);
    for(int i = (int)Direction2.Left; i < 4; ++i)
    {
      var g = f_room.GetDoor((Direction2)i);
      if(g.TargetMapId != -1 && g.SourceMapId == -1)
      {
        f_idx = g.TargetMapId;
        break;
      }
    }

    // isClearing is already true at this point, so Update begins culling from the next frame.
    EnterMap(f_idx);
  }

  /// <summary>
  /// Switches the current room, sets up portals once per room, then notifies GameController.
  /// OnEnterMap is always called. OnEnterFight is called when a non-boss room still has units or a
  /// boss room's boss is alive. OnEnterBossMap is called for any boss room. Finally the minimap is
  /// refreshed.
  /// </summary>
  public void EnterMap(int roomIndex)
  {
    Maps.CurrentRoomIndex = roomIndex;

    // 如果房间首次加载，需要设置Protal的状态
    if(!Maps.CurrentRoom.IsBlocked) {
      Maps.CurrentRoom.IsBlocked = true;

      if(Maps.CurrentRoom.Kind == MapCellType.Destination) {
        // In a Destination room, only the first secondary portal and its destination are started,
        // and only the first portal is activated.
        var ports = Maps.CurrentRoom.GetSecondaryPortals(false);
        if(ports != null && ports.Length > 0) {
          var p = ports[0];
          p.Running = true;
          p.Destination.Running = true;
        }
        var teleports = Maps.CurrentRoom.GetPortals(false);
        if(teleports != null && teleports.Length > 0) {
          teleports[0].State = Protal.PortalState.Active;
        }
      }
      else if(Maps.CurrentRoom.Kind == MapCellType.Start) {
        var teleports = Maps.CurrentRoom.GetPortals(false);
        if(teleports != null && teleports.Length > 0) {
          teleports[0].State = Protal.PortalState.Active;
        }
      }
    }

    GameController.Instance.OnEnterMap();

    // A non-boss room with zero units does not start a fight; a boss room ignores the unit count
    // and checks only the boss.
    if ((Maps.CurrentRoom.Kind != MapCellType.Boss && Maps.CurrentRoom.UnitCount > 0) ||  
      (Maps.CurrentRoom.Kind == MapCellType.Boss && !Maps.CurrentRoom.Boss.Dead))
    {
      GameController.Instance.OnEnterFight();
    }

    if(Maps.CurrentRoom.Kind == MapCellType.Boss) {
      GameController.Instance.OnEnterBossMap();
    }

    MiniMap.Instance.UpdateMiniMap(Maps);

    // Reset on every room entry, so the flag always refers to the current room.
    hasLayAwardChest = false;
  }

  public bool hasLayAwardChest;

  /// <summary>
  /// Reads one prefab from the chapterconfig bundle, which must carry ChapterEditor,
  /// Chapter_RegionEditor and MapChainConfigEditor. It then registers seven map prefixes and builds
  /// the JSON lookup tables. A second call throws, because LoadMapConfigs adds each prefix with
  /// Dictionary.Add.
  /// </summary>
  public void LoadMapSystemConfig(string configName) {
    var cfg = AssetBundleManager.LoadAsset<GameObject>(CHAPTERCONFIGBUNDLEFILENAME, configName);

    chapterConfigs = new Dictionary<int, Dictionary<int, ChapterConfig>>();
    var editor = cfg.GetComponent<ChapterEditor>();
    foreach (var i in editor.ChapterConfigs) {
      Dictionary<int, ChapterConfig> v;
      if (!chapterConfigs.TryGetValue(i.ChapterUpper, out v)) {
        v = new Dictionary<int, ChapterConfig>();
        chapterConfigs.Add(i.ChapterUpper, v);
      }

      v.Add(i.ChapterLower, i);
    }

    regionDefs = new Dictionary<int, RegionDef>();
    foreach (var i in cfg.GetComponent<Chapter_RegionEditor>().Chapters) {
      regionDefs[i.Chapter] = i;
    }

    mapChainConfig = cfg.GetComponent<MapChainConfigEditor>().MapChainConfig;

    LoadMapConfigs("normal_map");
    LoadMapConfigs("boss_map");
    LoadMapConfigs("supply_map");
    LoadMapConfigs("shop_map");
    LoadMapConfigs("badass_map");
    LoadMapConfigs("test_map");
    LoadMapConfigs("daily_map");

    // load monster spawn map
    var spawnmaps = ConfigManager.LoadJsonData<Chapter_MonsterSpawnMap[]>("chapter_monsterspawn_map");

    NormalMonsterNames = new Dictionary<int, Dictionary<int, Dictionary<MonsterType, List<string>>>>();
    foreach (var i in spawnmaps) {
      if (i.List != null && i.List.Count > 0) {
        Dictionary<int, Dictionary<MonsterType, List<string>>> a;
        if (!NormalMonsterNames.TryGetValue(i.Chapter[0], out a)) {
          a = new Dictionary<int, Dictionary<MonsterType, List<string>>>();
          NormalMonsterNames.Add(i.Chapter[0], a);
        }

        Dictionary<MonsterType, List<string>> b;
        if (!a.TryGetValue(i.Chapter[1], out b)) {
          b = new Dictionary<MonsterType, List<string>>();
          a.Add(i.Chapter[1], b);
        }

        List<string> c;
        if (!b.TryGetValue(i.Type, out c)) {
          c = new List<string>();
          b.Add(i.Type, c);
        }

        c.AddRange(i.List);
      }
    }

    var monsterspawn_configs = ConfigManager.LoadJsonData<Monster_Spawn_Struct[]>("monsterspawn");
    // Dictionary.Add throws if two monsterspawn rows share an Id.
    MonstersByName = new Dictionary<string, Monster_Spawn_Struct>();
    foreach (var i in monsterspawn_configs) {
      MonstersByName.Add(i.Id, i);
    }

    // load map indices
    var map_indices = ConfigManager.LoadJsonData<Chapter_MapPrefab_Indices_Struct[]>("mapindices");
    ChapterRouteTable = new Dictionary<int, Dictionary<int, Dictionary<MapSize, List<int>>>>();
    foreach (var i in map_indices) {
      // Rows without indices are skipped, so such a chapter/size pair has no entry at all rather
      // than an empty list.
      if (i.Indices != null && i.Indices.Count > 0) {
        Dictionary<int, Dictionary<MapSize, List<int>>> a;
        if (!ChapterRouteTable.TryGetValue(i.Chapter[0], out a)) {
          a = new Dictionary<int, Dictionary<MapSize, List<int>>>();
          ChapterRouteTable.Add(i.Chapter[0], a);
        }

        Dictionary<MapSize, List<int>> b;
        if (!a.TryGetValue(i.Chapter[1], out b)) {
          b = new Dictionary<MapSize, List<int>>();
          a.Add(i.Chapter[1], b);
        }

        List<int> c;
        if (!b.TryGetValue(i.Size, out c)) {
          c = new List<int>();
          b.Add(i.Size, c);
        }

        c.AddRange(i.Indices);
      }
    }

    var map_sizes = ConfigManager.LoadJsonData<Chapter_MapSize_Prob[]>("mapsizeprob");
    MapSizeProbabilities = new Dictionary<int, Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, float>>>>();
    foreach (var i in map_sizes) {
      Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, float>>> a;
      if (!MapSizeProbabilities.TryGetValue(i.Chapter[0], out a)) {
        a = new Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, float>>>();
        MapSizeProbabilities.Add(i.Chapter[0], a);
      }

      Dictionary<MonsterType, Dictionary<MapSize, float>> b;
      if (!a.TryGetValue(i.Chapter[1], out b)) {
        b = new Dictionary<MonsterType, Dictionary<MapSize, float>>();
        a.Add(i.Chapter[1], b);
      }

      Dictionary<MapSize, float> c;
      if (!b.TryGetValue(i.Type, out c)) {
        c = new Dictionary<MapSize, float>();
        b.Add(i.Type, c);
      }

      float holder = 0.0f;
      // The out value is unused; TryGetValue is only used to keep the first row for each size.
      if(!c.TryGetValue(i.Size, out holder)) {
        c.Add(i.Size, i.Prob);
      }
    }

    var strengths = ConfigManager.LoadJsonData<Chapter_MapSize_Strength[]>("chapterstrength");
    chapterStrengths = new Dictionary<int, Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, Chapter_MapSize_Strength>>>>();
    foreach (var i in strengths) {
      Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, Chapter_MapSize_Strength>>> a;
      if (!chapterStrengths.TryGetValue(i.Chapter[0], out a)) {
        a = new Dictionary<int, Dictionary<MonsterType, Dictionary<MapSize, Chapter_MapSize_Strength>>>();
        chapterStrengths.Add(i.Chapter[0], a);
      }

      Dictionary<MonsterType, Dictionary<MapSize, Chapter_MapSize_Strength>> b;
      if (!a.TryGetValue(i.Chapter[1], out b)) {
        b = new Dictionary<MonsterType, Dictionary<MapSize, Chapter_MapSize_Strength>>();
        a.Add(i.Chapter[1], b);
      }

      Dictionary<MapSize, Chapter_MapSize_Strength> c;
      if (!b.TryGetValue(i.Type, out c)) {
        c = new Dictionary<MapSize, Chapter_MapSize_Strength>();
        b.Add(i.Type, c);
      }

      Chapter_MapSize_Strength holder = null;
      if (!c.TryGetValue(i.Size, out holder)) {
        c.Add(i.Size, i);
      }
    }

    Debug.Log("LoadMapSystemConfig complete!");
  }

  /// <summary>
  /// 从asset bundle里面读取地图预制件，放进本service的数据结构里面
  /// </summary>
  void LoadMapConfigs(string prefix) {
    // Loads prefix0, prefix1 and so on until an asset is missing, so a gap in the numbering ends
    // the scan. Example: with normal_map0, normal_map1 and normal_map3, only the first two are
    // read.
    int iii = 0;
    var map_list_dict = new Dictionary<Direction2, List<List<MapConfigStructSerializable>>>();
    while (true) {
      var cfg = AssetBundleManager.LoadAsset<GameObject>("mapconfig", prefix + iii);
      if (!cfg) {
        break;
      }

      var list = new List<Direction2>();

      var editor = cfg.GetComponent<MapEditor>();
      var cfg_list = editor.MapList;

      // A one-map config can attach from any side, so it is registered under all four directions.
      if(cfg_list.Length == 1) {
        list.Add(Direction2.Left);
        list.Add(Direction2.Right);
        list.Add(Direction2.Bottom);
        list.Add(Direction2.Top);
      }
      else {
        // A multi-map chain is filed under a single direction: the first side of its first map
        // that is not -1, checked in the order Left, Right, Bottom, Top.
        MapConfigStructSerializable holder = cfg_list[0];
        if (holder.Left != -1) {
          list.Add(Direction2.Left);
        }
        else if (holder.Right != -1) {
          list.Add(Direction2.Right);
        }
        else if (holder.Bottom != -1) {
          list.Add(Direction2.Bottom);
        }
        else if (holder.Top != -1) {
          list.Add(Direction2.Top);
        }
        else {
          // A chain whose first map has no connection is logged and skipped; the counter is still
          // advanced so the scan continues.
          Debug.LogError("房间连接错误: " + cfg.name);
          ++iii;
          continue;
        }
      }

      foreach (var j in list) {
        List<List<MapConfigStructSerializable>> l;
        if (!map_list_dict.TryGetValue(j, out l)) {
          l = new List<List<MapConfigStructSerializable>>();
          map_list_dict.Add(j, l);
        }

        // Important: Must use the copy clone of the data card. cus the original data in editor will be change after run.
        l.Add(new List<MapConfigStructSerializable>(cfg_list));
      }

      ++iii;
    }

    // Dictionary.Add throws if this prefix has already been registered.
    mapChainsByKey.Add(prefix, map_list_dict);
  }

  /// <summary>
  /// If the chapter/level pair is not in the daily tables, completion resolves false immediately.
  /// Otherwise the route index is mapped to a chapter index, falling back to 0 when the mapping
  /// fails. The route is selected, and after the current maps are cleared the state object
  /// continues with LoadRandomMap.
  /// </summary>
  public IPromise<bool> LoadDailyChallengeMap(int chapter, int level, Direction2 entryDirection, int routeIndex) {
    var state = new DailyMapLoadState();
    state.owner = this;
    state.chapter = chapter;
    state.level = level;
    state.entryDirection = entryDirection;
    state.completion = new Promise2<bool>();

    if (ContainsDailyChapter(state.chapter, state.level)) {
      int chapter_idx;
      if (!MapToRoute(routeIndex, out chapter_idx)) {
        chapter_idx = 0;
      }

      // The route is chosen before the clearing starts, so it is already set when LoadRandomMap
      // runs.
      GotoDailyRouteByChapter(state.chapter, state.level, chapter_idx);

      ClearMapsRoutine().Then(() => { state.LoadRandomMap(); });
    }
    else {
      state.completion.Resolve(false);
    }

    return state.completion;
  }


  /// <summary>
  /// Always checks chapter -1, level 1 against the normal chapter tables. If that pair is missing,
  /// completion resolves false without clearing anything.
  /// </summary>
  public IPromise<bool> LoadGuideMap(string mapConfigName) {
    var state = new GuideMapLoadState();
    state.owner = this;
    state.mapConfigName = mapConfigName;
    state.completion = new Promise2<bool>();

    state.chapter = -1;
    state.level = 1;
    if (ContainsNormalChapter(state.chapter, state.level)) {
      ClearMapsRoutine().Then(() => { state.LoadGuideMap2(); });
    }
    else {
      state.completion.Resolve(false);
    }

    return state.completion;
  }

}
}
