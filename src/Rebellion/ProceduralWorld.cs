/*
 * Builds and tears down per-theme scenery for a procedural map. StageFactory maps a MapTheme to a
 * MapStep, and Enter reads rooms, lakes and layout from MapSystem.Instance2, so that data must
 * exist first. LakeStage puts a background on the camera, shadows and layered wave effects around
 * rooms and lakes, and trees in cells near each room, whose footprints it marks as Fill in the map
 * grid; Update shows each tree only while it overlaps the camera's ground rect. StarStage spawns
 * pooled stars, and each Exit destroys or despawns the objects its stage tracks. The other types
 * hold data: door bounds, comma-joined id lists and map definitions.
 */
using System;
using System.Collections.Generic;
using Algorithms;
using CreativeSpore.SuperTilemapEditor;
using Rebellion.AssetBundles;
using SQLite4Unity3d;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rebellion
{
	public class LakeStage : MapStep
	{
		/// <summary>
		/// Background instance parented to the camera; Exit destroys it once and then nulls the
		/// field.
		/// </summary>
		private GameObject goLight;
		/// <summary>
		/// Every wave and origin-wave instance made in Enter, for rooms, lakes and trees; Exit
		/// destroys them all.
		/// </summary>
		private List<GameObject>	waves = new List<GameObject>();
		private List<GameObject>	lakeShadows = new List<GameObject>();
		/// <summary>
		/// One entry per placed tree; Update reads it to cull trees by camera overlap, and Exit
		/// destroys each Instance.
		/// </summary>
		private List<SpawnEntry>	collisionInfos = new List<SpawnEntry>();

		public List<SpawnEntry> Spawns
		{
			get
			{
				return this.collisionInfos;
			}
		}
		
		/// <summary>
		/// Size is the tree's background tilemap extent plus 2.04 units on each axis (0.68 * 3), a
		/// margin so culling doesn't pop a tree at the view edge.
		/// </summary>
		public struct SpawnEntry
		{
			public GameObject	Instance;
			public Vector2		Size;
		}


		public override void Enter()
		{
			string	bgPrefab		= "chapter_1/Background";
			string	wavePrefab		= "chapter_1/Wave";
			string	waveRedPrefab	= "chapter_1/Wave2";
			string	originWavePrefab	  = "chapter_1/OriginWave";
			string	originWaveRedPrefab   = "chapter_1/OriginWave2";
			string	lakeShadowPrefab	= "chapter_1/Shadow";
			string[]	treePrefabs	= new string[]
			{
				"chapter_1/yuansu001",
				"chapter_1/yuansu002",
				"chapter_1/yuansu003",
				"chapter_1/yuansu004",
				"chapter_1/yuansu005",
				"chapter_1/yuansu006",
				"chapter_1/yuansu007",
			};

			// LoadAsset yields templates; every scene object below is a fresh Instantiate copy.
			GameObject	bgGo = AssetBundleManager.LoadAsset<GameObject>(bgPrefab);
			GameObject	lakeShadowGo	= AssetBundleManager.LoadAsset<GameObject>(lakeShadowPrefab);

			GameObject	waveGo = AssetBundleManager.LoadAsset<GameObject>(wavePrefab);
			GameObject	waveRedGo  = AssetBundleManager.LoadAsset<GameObject>(waveRedPrefab);
			
			GameObject		originWaveGo = AssetBundleManager.LoadAsset<GameObject>(originWavePrefab);
			GameObject		originWaveRedGo  = AssetBundleManager.LoadAsset<GameObject>(originWaveRedPrefab);

			GameObject[] treeGos	= new GameObject[treePrefabs.Length];
			for(int i = 0; i < treePrefabs.Length;i++)
			{
				treeGos[i] = AssetBundleManager.LoadAsset<GameObject>(treePrefabs[i]);
			}

			CameraController cc = CameraController.Instance;
			GameObject bgGO = UnityEngine.Object.Instantiate(bgGo);
			bgGO.SetActive(true);
			bgGO.transform.parent = cc.transform;
			// The line runs from half the height above zero to half below, with width equal to the
			// rect width, so a 20 x 12 ground rect gets a 20 x 12 strip.
			Rect rt = cc.GetCameraLookAtGroundRect(0f);
			bgGO.transform.position = rt.center;
			var lkLine = bgGO.GetComponent<LineRenderer>();
			lkLine.startWidth = rt.width;
			lkLine.endWidth = rt.width;
			lkLine.positionCount = 2;
			lkLine.SetPosition(0, new Vector2(0, rt.height / 2));
			lkLine.SetPosition(1, new Vector2(0, -rt.height / 2));
			this.goLight = bgGO;

			var mapSys = MapSystem.Instance2;
			var maps = mapSys.Maps.RoomConfigs;
			Vector2 gridSize = mapSys.Layout.CellSize;
			// Padding in world units added around rooms, lakes and tree footprints before sizing
			// waves.
			float borderDelta = 0.1f;
			foreach(var m in maps)
			{
				Rect newRect = m.WorldBounds;
				// Destination rooms get no shadow and use the red wave variants.
				if(m.Kind != MapCellType.Destination)
				{
					var shadowGo			= GameObject.Instantiate(lakeShadowGo);
					shadowGo.SetActive(true);
					Vector2 shadowSpriteSize     = shadowGo.GetComponent<SpriteRenderer>().size;

					// The shadow is the room's width and 1.5 cells tall; scaling by target /
					// sprite size stretches the sprite to fit, and centering 0.75 cells below the
					// bottom edge puts its top edge on that edge (cell height 1, room y 10 gives a
					// band from 8.5 to 10).
					Vector2 shadowSize = new Vector2(newRect.width, gridSize.y * 1.5f);
					shadowGo.transform.parent = m.Tilemap.transform;
					shadowGo.transform.localScale = new Vector3(shadowSize.x / shadowSpriteSize.x, shadowSize.y / shadowSpriteSize.y, 1.0f);
					shadowGo.transform.position = new Vector2(newRect.center.x, newRect.y - gridSize.y * 0.75f);
					this.lakeShadows.Add(shadowGo);
				}

				// Pads each side by borderDelta and drops one cell row; a room at (0,0) of 8 x 6
				// with cell height 1 becomes (-0.1,-0.1) of 8.2 x 5.2.
				newRect.Set(newRect.x - borderDelta, newRect.y - borderDelta, newRect.width + borderDelta*2, newRect.height - gridSize.y + borderDelta*2);
				// Each area gets two WaveEffects, started half a Cycle apart so they are out of
				// phase, that go from the padded size to one unit larger, plus one
				// OriginWaveEffect.
				GameObject go	= GameObject.Instantiate((m.Kind == MapCellType.Destination) ? waveRedGo : waveGo);
				go.SetActive(true);
				var wave = go.GetComponent<WaveEffect>();
				go.transform.parent = m.Tilemap.transform;
				go.transform.position = newRect.center;
				wave.StartSize = newRect.size;
				wave.EndSize = wave.StartSize + Vector2.one;
				wave.SetTimeElapsed(wave.Cycle * 0.5f);
				this.waves.Add(go);
				
				go  = GameObject.Instantiate((m.Kind == MapCellType.Destination) ? waveRedGo : waveGo);
				go.SetActive(true);
				var wave2 = go.GetComponent<WaveEffect>();
				go.transform.parent = m.Tilemap.transform;
				go.transform.position = newRect.center;
				wave2.StartSize = newRect.size;
				wave2.EndSize = wave2.StartSize + Vector2.one;
				wave2.SetTimeElapsed(0);
				this.waves.Add(go);
				
				go  = GameObject.Instantiate((m.Kind == MapCellType.Destination) ? originWaveRedGo : originWaveGo);
				go.SetActive(true);
				var originWave = go.GetComponent<OriginWaveEffect>();
				go.transform.parent = m.Tilemap.transform;
				go.transform.position = newRect.center;
				originWave.StartSize = newRect.size;
				// wave.StartSize equals newRect.size here, so the origin wave grows by just 0.05
				// units.
				originWave.EndSize = wave.StartSize + new Vector2(0.05f, 0.05f);
				originWave.SetTimeElapsed(0);
				this.waves.Add(go);
			}
			
			// Lakes are optional; they use only the normal wave prefabs and are parented to their
			// TargetGroup.
			var lakeMaps = mapSys.Maps.Rooms;
			if(lakeMaps != null)
			{
				foreach(var lakeMap in lakeMaps)
				{
					Rect newRect = lakeMap.AreaRect;
					//设置shadow
					var shadow	= GameObject.Instantiate(lakeShadowGo);
					shadow.SetActive(true);
					Vector2 shadowSpriteSize = shadow.GetComponent<SpriteRenderer>().size;
					Vector2 shadowSize = new Vector2(newRect.width, gridSize.y * 1.5f);
					shadow.transform.parent = lakeMap.TargetGroup.transform;
					shadow.transform.localScale = new Vector3(shadowSize.x / shadowSpriteSize.x, shadowSize.y / shadowSpriteSize.y, 1.0f);
					shadow.transform.position = new Vector2(newRect.center.x, newRect.y - gridSize.y * 0.75f);
					// Only horizontal lakes get the padding and row trim; other lakes use AreaRect
					// unchanged.
					if(lakeMap.Orientation == Orientation.horizontal)
					{
						newRect.Set(newRect.x - borderDelta, newRect.y - borderDelta, newRect.width + borderDelta*2, newRect.height - gridSize.y + borderDelta*2);
					}
					
					//设置水波
					GameObject go	= GameObject.Instantiate(waveGo);
					go.SetActive(true);
					var wave = go.GetComponent<WaveEffect>();
					go.transform.parent = lakeMap.TargetGroup.transform;
					go.transform.position = newRect.center;
					wave.StartSize = newRect.size;
					wave.EndSize = wave.StartSize + Vector2.one;
					wave.SetTimeElapsed(wave.Cycle * 0.5f);
					this.waves.Add(go);
					
					go  = GameObject.Instantiate(waveGo);
					go.SetActive(true);
					var wave2 = go.GetComponent<WaveEffect>();
					go.transform.parent = lakeMap.TargetGroup.transform;
					go.transform.position = newRect.center;
					wave2.StartSize = newRect.size;
					wave2.EndSize = wave2.StartSize + Vector2.one;
					wave2.SetTimeElapsed(0);
					this.waves.Add(go);
					
					//设置波源
					go  = GameObject.Instantiate(originWaveGo);
					go.SetActive(true);
					var originWave = go.GetComponent<OriginWaveEffect>();
					go.transform.parent = lakeMap.TargetGroup.transform;
					go.transform.position = newRect.center;
					originWave.StartSize = newRect.size;
					originWave.EndSize = wave.StartSize + new Vector2(0.05f, 0.05f);
					originWave.SetTimeElapsed(0);
					this.waves.Add(go);
				}
			}
			
			var curRoom = mapSys.Layout;
			// The layout's world rect, from Origin to Pivot, used below to clip tree footprints
			// before marking the grid.
			var curRoomRect = new Rect(curRoom.Origin, curRoom.Pivot - curRoom.Origin);
			for(int i = 0; i < maps.Count; ++i)
			{
				var m = maps[i];

				var gridRange = curRoom.ToCellRegion(m.WorldBounds);
				
				// Integer Random.Range excludes its max, so 5 to 7 tree attempts per room, and
				// treeIndex 0 to 6 covers the seven prefabs.
				int treeCount = Random.Range(5, 8);
				for(int tci = 0; tci < treeCount; ++tci)
				{
					int treeIndex = Random.Range(0, 7);
					int x,y;
					// d picks a side: 0 lower x, 1 higher x, 2 lower y, 3 higher y; with MinX 10,
					// side 0 samples x from 2 to 7, i.e. 3 to 8 cells out, and y spans the room
					// plus up to 8 cells beyond.
					int d = Random.Range(0, 4);
					if(d == 0)
					{
						x = Random.Range(gridRange.MinX - 8, gridRange.MinX - 2);
						y = Random.Range(gridRange.MinY - 8, gridRange.MaxY + 8);
					}
					else if(d == 1)
					{
						x = Random.Range(gridRange.MaxX + 2, gridRange.MaxX + 8);
						y = Random.Range(gridRange.MinY - 8, gridRange.MaxY + 8);
					}
					else if(d == 2)
					{
						x = Random.Range(gridRange.MinX - 8, gridRange.MaxX + 8);
						y = Random.Range(gridRange.MinY - 8, gridRange.MinY - 2);
					}
					else
					{
						x = Random.Range(gridRange.MinX - 8, gridRange.MaxX + 8);
						y = Random.Range(gridRange.MaxY + 2, gridRange.MaxY + 8);
					}

					// A null result skips this attempt, so a room can get fewer trees than
					// treeCount.
					GridRect? findRt = curRoom.SearchNearestBlock(x, y, 7, 7, CellGrid.CellState.Outside, 8, 0);
					if(findRt.HasValue)
					{
						//生成树
						GridRect findR = findRt.Value;
						// The tree's position is the world midpoint between the found block's min
						// and max cells.
						var gridMin = curRoom.ToWorld(new Point2D(findR.MinX, findR.MinY));
						var gridMax = curRoom.ToWorld(new Point2D(findR.MaxX, findR.MaxY));
						var gridMid = (gridMin + gridMax) / 2;
						var treeGo = GameObject.Instantiate(treeGos[treeIndex]);
						treeGo.SetActive(true);
						treeGo.transform.parent = mapSys.MapParent.transform;
						treeGo.transform.position = gridMid;
						
						// Tree prefabs must have a child named background with a Tilemap; its
						// extent from the min to the max cell centre, plus half a cell each way,
						// is the tree footprint.
						var bgTilemap = treeGo.transform.Find("background").GetComponent<Tilemap>();
						Vector2 bottomLeft = (Vector2)TilemapPositionUtil.GridToWorldPosition(bgTilemap, bgTilemap.MinColumn, bgTilemap.MinRow) - bgTilemap.CellSize * 0.5f;
						Vector2 topRight   = (Vector2)TilemapPositionUtil.GridToWorldPosition(bgTilemap, bgTilemap.MaxColumn, bgTilemap.MaxRow) + bgTilemap.CellSize * 0.5f;
						var collisionRect = new Rect(bottomLeft, topRight - bottomLeft);
						this.collisionInfos.Add(new SpawnEntry{Instance = treeGo, Size = collisionRect.size + new Vector2(0.68f, 0.68f) * 3});

						Rect refreshRect;
						// Only the part of the footprint inside the layout rect is marked Fill; a
						// tree wholly outside changes no grid cells.
						if(global::Utils.GeometryUtils.IntersectRect(curRoomRect, collisionRect, out refreshRect))
						{
							mapSys.UpdateMapGridInfo(refreshRect, CellGrid.CellState.Fill);
						}

						// Tree waves are padded but keep full height, unlike rooms, and are
						// parented to the tree, so Update hides them along with it.
						collisionRect.Set(collisionRect.x - borderDelta, collisionRect.y - borderDelta, collisionRect.width + borderDelta*2, collisionRect.height + borderDelta*2);
						
						GameObject go	= GameObject.Instantiate(waveGo);
						go.SetActive(true);
						var wave = go.GetComponent<WaveEffect>();
						go.transform.parent = treeGo.transform;
						go.transform.position = collisionRect.center;
						wave.StartSize = collisionRect.size;
						wave.EndSize = wave.StartSize + Vector2.one;
						wave.SetTimeElapsed(wave.Cycle * 0.5f);
						this.waves.Add(go);
						
						go  = GameObject.Instantiate(waveGo);
						go.SetActive(true);
						var wave2 = go.GetComponent<WaveEffect>();
						go.transform.parent = treeGo.transform;
						go.transform.position = collisionRect.center;
						wave2.StartSize = collisionRect.size;
						wave2.EndSize = wave2.StartSize + Vector2.one;
						wave2.SetTimeElapsed(0);
						this.waves.Add(go);
						
						go  = GameObject.Instantiate(originWaveGo);
						go.SetActive(true);
						var originWave = go.GetComponent<OriginWaveEffect>();
						go.transform.parent = treeGo.transform;
						go.transform.position = collisionRect.center;
						originWave.StartSize = collisionRect.size;
						originWave.EndSize = wave.StartSize + new Vector2(0.05f, 0.05f);
						originWave.SetTimeElapsed(0);
						this.waves.Add(go);
					}
				}
			}
		}

		/// <summary>
		/// Each list is emptied after destroying, so a later Enter starts from empty lists; the
		/// implicit bool check skips a background already destroyed.
		/// </summary>
		public override void Exit()
		{
			if(this.goLight)
			{
				GameObject.Destroy(this.goLight);
				this.goLight = null;
			}

			foreach(var go in this.waves)
			{
				GameObject.Destroy(go);
			}
			this.waves.Clear();

			foreach(var go in this.lakeShadows)
			{
				GameObject.Destroy(go);
			}
			this.lakeShadows.Clear();

            foreach (var collisionInfo in this.collisionInfos)
            {
            	GameObject.Destroy(collisionInfo.Instance);
            }
            this.collisionInfos.Clear();
		}

		/// <summary>
		/// Builds each tree's rect around its transform position, the footprint midpoint it was
		/// placed at; deactivated trees keep their transform, so they turn back on when the camera
		/// returns.
		/// </summary>
		public override void Update()
		{
			Rect camGroundRect = CameraController.Instance.GetCameraLookAtGroundRect(0f);
            foreach (var collisionInfo in this.collisionInfos)
            {
            	var collisionRect = new Rect((Vector2)collisionInfo.Instance.transform.position - collisionInfo.Size / 2,  collisionInfo.Size);
            	collisionInfo.Instance.SetActive(camGroundRect.Overlaps(collisionRect));
	        }
		}
	}

    public static class StageFactory
    {
	    /// <summary>
	    /// Themes other than Lake and Star yield null, which callers must handle.
	    /// </summary>
	    public static MapStep	Create(MapTheme chapter)
	    {
		    switch(chapter)
		    {
			    case MapTheme.Lake:
				    return new LakeStage();
			    case MapTheme.Star:
				    return new StarStage();
			    default:
				    break;
		    }

		    return null;
	    }
    }

	public class StarStage : MapStep
	{
		/// <summary>
		/// Stars come from a TrashMan pool and Exit returns them to it rather than destroying them.
		/// </summary>
		private List<GameObject>	stars = new List<GameObject>();
		
		public override void Enter()
		{
			string		trashManRecycleBinStarName	= "chapter_3/Star";
			// The recycle bin is made and registered on the first Enter only; later Enters reuse
			// it.
			TrashManRecycleBin trashManStar = TrashMan.recycleBinForGameObjectName(trashManRecycleBinStarName);
			if(trashManStar == null)
			{
				trashManStar  = new TrashManRecycleBin(AssetBundleManager.LoadAsset<GameObject>(trashManRecycleBinStarName), trashManRecycleBinStarName);
				TrashMan.manageRecycleBin(trashManStar);
			}
			var cc = CameraController.Instance;
			var rect = cc.GetCameraLookAtGroundRect(0f);

			// These 30 stars are scattered over the camera's ground rect and parented to the
			// camera, so they move with it.
			int starCount = 30;
			for(int i = 0; i < starCount; ++i)
			{
				float x	= Random.Range(rect.xMin, rect.xMax);
				float y	= Random.Range(rect.yMin, rect.yMax);
				var go	= trashManStar.spawn();
				go.SetActive(true);
				go.transform.parent = cc.transform;
				go.transform.position = new Vector2(x, y);
				this.stars.Add(go);
			}

			// These 100 stars are spread over the layout rect from Origin to Pivot and parented to
			// MapParent.
			starCount = 100;
			var lbPos = MapSystem.Instance2.Layout.Origin;
			var ruPos = MapSystem.Instance2.Layout.Pivot;
			for(int i = 0; i < starCount; ++i)
			{
				float x = Random.Range(lbPos.x, ruPos.x);
				float y = Random.Range(lbPos.y, ruPos.y);
				var go  = trashManStar.spawn();
				go.SetActive(true);
				go.transform.parent = MapSystem.Instance2.MapParent.transform;
				go.transform.position = new Vector2(x, y);
				this.stars.Add(go);
			}
		}

		public override void Exit()
		{
			foreach(var go in this.stars)
			{
				TrashMan.despawn(go);
			}
			
			this.stars.Clear();
		}
	}

	/// <summary>
	/// Bounds are stored relative to SourceTilemap's position: with the tilemap at (10,0), a world
	/// center of (12,3) is kept as (2,3), and after the tilemap moves to (20,0) WorldRect reports
	/// (22,3). SourceTilemap must be set before Link or WorldRect are assigned or read.
	/// </summary>
	public class ExitPoint
	{
		public Tilemap           SourceTilemap;
		public Vector2           Offset;
		public DoorController    Door;
		private MapBounds        bounds;

		public MapBounds             Link  //  grid aabb center is based on cur room even map changed
		{
			set
			{
				this.bounds = value;
				this.bounds.WorldRect.center -= (Vector2)this.SourceTilemap.transform.position;
			}
		}
		
		public Rect					WorldRect  //  world aabb center is based on cur room even map changed
		{
			get { var swr = this.bounds.WorldRect; swr.center += (Vector2)this.SourceTilemap.transform.position; return swr; }
			set { this.bounds.WorldRect = value; this.bounds.WorldRect.center -= (Vector2)this.SourceTilemap.transform.position; }
		}
		
		public GridRect             Cell
		{
			get { return this.bounds.CellRect; }
			set { this.bounds.CellRect = value; }
		}
		
		public        int                   SourceMapId        = -1;
		public        int                   TargetMapId        = -1;
		public        int                   SlotId             = -1;
		public        bool                  IsOpen             = true;
		
		/// <summary>
		/// Values other than the four sides fall through to Top.
		/// </summary>
		public static Direction2            Opposite(Direction2 direction)
		{
			switch( direction )
			{
				case Direction2.Top:		return Direction2.Bottom;
				case Direction2.Bottom:	return Direction2.Top;
				case Direction2.Left:		return Direction2.Right;
				case Direction2.Right:		return Direction2.Left;
			}    return Direction2.Top;
		}
		
		/// <summary>
		/// Values other than the four sides fall through to "up".
		/// </summary>
		public static string                DirectionName(Direction2 direction)
		{
			switch( direction )
			{
				case Direction2.Top:		return "up";
				case Direction2.Bottom:	return "down";
				case Direction2.Left:		return "left";
				case Direction2.Right:		return "right";
			}    return "up";
		}
		
	}

	/// <summary>
	/// Ids is marked Ignore for SQLite, so only IdsText is stored: call FormatIds before saving and
	/// ParseIdsText after loading, e.g. Ids {3,15,7} round-trips as "3,15,7".
	/// </summary>
	public class IntListRecord
	{
		public int							Index { get; set; }
		public bool							IsLocked { get; set; }
		[Ignore]
		public int[]						Ids { get; set; }
		public string						IdsText { get; set; }
		
		public void	ParseIdsText()
		{
			// Null or empty text leaves Ids as it was; int.Parse throws on any non-numeric piece,
			// such as the empty entry a trailing comma yields.
			if( !string.IsNullOrEmpty(this.IdsText) )
			{
				var resultStrs = this.IdsText.Split(',');
				this.Ids = new int[resultStrs.Length];
				for(int i = 0; i < resultStrs.Length; ++i)
				{
					this.Ids[i]	= int.Parse(resultStrs[i]);
				}
			}
		}

		public void	FormatIds()
		{
			// Null or empty Ids leaves IdsText as it was rather than clearing it.
			if(this.Ids != null && this.Ids.Length > 0 )
			{
				string r = this.Ids[0].ToString();
				for(int i = 1; i < this.Ids.Length; ++i)
				{
					r += "," + this.Ids[i].ToString();
				}
				this.IdsText = r;
			}
		}
	}

	public class GridCoord
	{
		public int X { get; set; }
		public int Y { get; set; }
	}

	public class MapDefinition
	{
		public RouteType		Chapter;
		public string			Title;
		public string			Description;
		public ItemQuality		Layout;
		public int				Level;
		public int				Cost;
		public int				Order;
		public string			Scene;
		public int[]			UnlockIds;

		public Direction2[]	Exits;
		public MapIndex_MapType_Chance[]	TypeChances;
		
		public int				Seed;
		public MapIndex_MapName[]		MapNames;
		
		public string			Theme;
		public MonsterType		Boss;
		public MonsterModify[]	MonsterModifies;
		public AbilityEntry[]	EnemySpawns;

		public float			MinDifficulty;
		public float			MaxDifficulty;
		public DropItemConfig[]	DropItems;
		public ItemInLink[]		ItemsInLink;
		public ItemInMap[]		ItemsInMap;
		public ItemInMapType[]	ItemsInMapType;
		
		public bool				HasShop;
		
		public ChestItemRequest[]	RoomVariants;

		public bool				IsStart;
		public Direction2[]	LockedSides;

		public bool				IsSafe;
		public float			Weight;
		public bool				IsHidden;
		
		public AbilityType_Chance[]AbilityChances;
		
		public float			Rarity;
		public MapType_Chance[]	MapTypeChances;

		// The route parser and the map code name some fields otherwise; these are those names.
		public ItemInLink[]		ItemInLinks { get => ItemsInLink; set => ItemsInLink = value; }
		public ItemInLink[]		FollowItems { get => ItemsInLink; set => ItemsInLink = value; }
		public ItemInMap[]		ItemInMaps { get => ItemsInMap; set => ItemsInMap = value; }
		public ItemInMap[]		MapItems { get => ItemsInMap; set => ItemsInMap = value; }
		public ItemInMapType[]	ItemInMapTypes { get => ItemsInMapType; set => ItemsInMapType = value; }
		public ItemInMapType[]	MapTypeItems { get => ItemsInMapType; set => ItemsInMapType = value; }
		public AbilityType_Chance[] AbilityTypeChances { get => AbilityChances; set => AbilityChances = value; }
		public MapType_Chance[]	InsertExtraMaps { get => MapTypeChances; set => MapTypeChances = value; }
		public MonsterModify[]	MonsterModifiers { get => MonsterModifies; set => MonsterModifies = value; }
		/// <summary>
		/// These four are read-only and each returns IsHidden.
		/// </summary>
		public bool				IsTempRoom => IsHidden;
		public bool				CharacterLevel => IsHidden;
		public bool				WaveLevel => IsHidden;
		public bool				HasBetterChest => IsHidden;
	}
}
