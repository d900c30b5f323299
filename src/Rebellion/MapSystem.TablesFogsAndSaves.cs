/*
 * Places props and NPCs into rooms, builds the daily-challenge chapter, route and region tables,
 * keeps fog sprites around the camera, turns rooms and the route tree into save records, and sizes
 * the map grid. The table spawners share one pattern. They find the room's MapItemMark and convert
 * its centre to a layout cell and back to world space. They instantiate table prefabs under that
 * mark, lay them out in a row with GeometryUtils, and then fill each table. Fog sprites come from
 * FogPool and go back to it. SyncFogs keeps FogRenderers the same length as the fog entries before
 * it positions each one. The route save methods flatten the tree into a list and record each
 * node's children as indexes into that same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Algorithms;
using DG.Tweening;
using KVLib;
using Rebellion.AssetBundles;
using Newtonsoft.Json;
using Rebellion.DropItem;
using Rebellion.GameMap;
using Rebellion.Item;
using Rebellion.NPC;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Rebellion
{
	/// <summary>
	/// 地图系统
	/// </summary>
	public partial class MapSystem : MonoBehaviour
	{
		#region 地图放置元素

		/// <summary>
		/// 放置塔罗牌
		/// </summary>
		/// <param name="room"></param>
		/// <param name="count"></param>
		private void SpawnTarotTables(Room room, int count)
		{
			// 塔罗牌id
			var tarotIds = new List<string>();
			// The candidate list is every key in the tarot ability table minus the tarots the hero
			// already holds, so a card the hero owns is never offered again.
			var tarots = ConfigManager.Instance.GetAbilities("Tarot/tarot_abilities").Keys;
			var heroCmp = GameController.Instance.HeroEntity.GetSceneComponent<HeroCmp>();
			foreach (var tarotId in tarots)
			{
				if (!heroCmp.GetTarotList().Contains(tarotId))
				{
					tarotIds.Add(tarotId);
				}
			}

			var tarotControllers = new List<TarotController>();

			// This runs when a card is bought. It removes the card from the local list and
			// switches on the first child under the buyer's RectTransform.
			Action<UnitController, TarotController> action = (unit, card) =>
			{
				tarotControllers.Remove(card);
				unit.GetComponentInChildren<RectTransform>().GetChild(0).gameObject.SetActive(true);
			};

			// 在大厅的放置区
			var z = room.Tilemap.GetComponentInChildren<MapItemMark>();
			// The mark's Point rectangle is in local space, so its centre goes through the mark's
			// local-to-world matrix. The cell round trip then puts the row on that cell's world
			// position.
			Vector3 tablePosition = z.transform.localToWorldMatrix.MultiplyPoint3x4(z.Point.center);
			var mCenter = Layout.ToWorld(Layout.ToCell(tablePosition));
			var center = mCenter;
			// 特殊桌子
			MapItemMark[] markers = new MapItemMark[count];
			// 加载桌子
			GameObject tarotTable = AssetBundleManager.LoadAsset<GameObject>("map/TarotTable");
			// Each table is parented to the mark so that it belongs to the room's tilemap
			// hierarchy. Its position is set afterwards by the row layout.
			for (int i = 0; i < count; i++)
			{
				MapItemMark marker = Object.Instantiate(tarotTable).GetComponent<MapItemMark>();
				marker.transform.parent = z.transform;
				markers[i] = marker;
			}

			GeometryUtils.ArrangeBehavioursInRow(center, new Vector2(2.72f, 3.4f), 0.68f,
				new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), markers);
			// 随机选塔罗牌id
			var selectedTarotIds = RandomHelper.SampleList(tarotIds, count);
			GameObject tarot = AssetBundleManager.LoadAsset<GameObject>("item/Tarot");
			for (int i = 0; i < count; i++)
			{
				var tarotObj = Object.Instantiate(tarot);
				tarotObj.transform.parent = MapParent.transform;
				// Each card goes under MapParent rather than under its table, at the world
				// position of that table's marker centre.
				tarotObj.transform.position = markers[i].transform.localToWorldMatrix
					.MultiplyPoint3x4(markers[i].Point.center);
				var tarotController = tarotObj.GetComponent<TarotController>();
				// With the daily challenge's DarkTarot flag set, every card is spawned with back
				// set to true. Otherwise back is false.
				if (GameController.Instance.DailyChallenge.DarkTarot)
				{
					tarotController.back = true;
				}
				else
				{
					tarotController.back = false;
				}

				var id = selectedTarotIds[i];
				tarotController.AbilityId = id;
				tarotControllers.Add(tarotController);
				// All cards share one handler, so buying any card runs the same removal and
				// activation.
				tarotController.OnTarotPurchased += action;

				// 埋点-获取塔罗牌
				var es = StatTracker.Instance.DropTarotMessage;
				var ps = new Dictionary<string, object>();
				ps.Add("tarot_id", selectedTarotIds[i]);
				ps.Add("tarot", LocalizationManager.Translate(selectedTarotIds[i]));
				Umeng.AnalyticsTracker.LogEvent(es, ps);
			}
		}

		/// <summary>
		/// 放置三选货架
		/// </summary>
		/// <param name="room"></param>
		private void SpawnItemTables(Room room)
		{
			ItemTableController[] itemTables;

			// 三个怪物属性的索引表
			List<KeyValue> abilities = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(3);

			//在大厅的放置区
			MapItemMark marker = room.Tilemap.GetComponentInChildren<MapItemMark>();
			Vector3 tablePosition = marker.transform.localToWorldMatrix.MultiplyPoint3x4(marker.Point.center);

			var mCenter = Layout.ToWorld(Layout.ToCell(tablePosition));
			//三顿货架
			itemTables = new ItemTableController[3];
			GameObject itemTable = AssetBundleManager.LoadAsset<GameObject>("map/ItemTable");
			for (int i = 0; i < 3; i++)
			{
				ItemTableController tableController = Object.Instantiate(itemTable).GetComponent<ItemTableController>();
				tableController.transform.parent = marker.transform;
				itemTables[i] = tableController;
			}

			GeometryUtils.ArrangeBehavioursInRow(mCenter, new Vector2(3.4f, 3.4f), 0.68f,
				new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), itemTables);

			// The handler is declared as null first so the lambda can refer to itself. On the
			// first Consumed event from any of the three tables, it unsubscribes itself from all
			// three, so it runs at most once per set.
			System.Action<ItemTableController> handle = null;
			handle = table =>
			{
				foreach (var other in itemTables)
				{
					other.Consumed -= handle;
				}
			};
			for (int i = 0; i < itemTables.Length; i++)
			{
				ItemTableController itemTable2 = itemTables[i];
				// Each table gets a random ability id for its own drawn key. abilities[i] lines up
				// with itemTables[i].
				int careerArtifactId = ConfigManager.Instance.GetRandomItemAbilityId(abilities[i].Key);
				itemTable2.PlaceItem(ItemKind.Ability, careerArtifactId);
				itemTable2.Consumed += handle;
				itemTable2.ActiveTable();
				// The cost is cleared after PlaceItem and ActiveTable, so these ability pickups
				// are free.
				itemTable2.PlacedItem.GetComponent<APickupCmp>().PickupCost = 0;
			}
		}

		/// <summary>
		/// 放置挂饰三选货架
		/// </summary>
		/// <param name="room"></param>
		private void SpawnOrnamentTables(Room room)
		{
			ItemTableController[] itemTables;

			// 挂饰服饰房的放置区和三顿货架
			OrnamentData[] ornaments = Singleton<OrnamentCollection>.Instance.PickOrnaments(0, 3, 0);
			// 大厅的放置区
			var marker = room.Tilemap.GetComponentInChildren<MapItemMark>();
			Vector3 tablePosition = marker.transform.localToWorldMatrix.MultiplyPoint3x4(marker.Point.center);
			var mCenter = Layout.ToWorld(Layout.ToCell(tablePosition));
			//三顿货架
			itemTables = new ItemTableController[3];
			GameObject itemTable = AssetBundleManager.LoadAsset<GameObject>("map/ItemTable");
			for (int i = 0; i < 3; i++)
			{
				ItemTableController tableController = Object.Instantiate(itemTable).GetComponent<ItemTableController>();
				tableController.transform.parent = marker.transform;
				itemTables[i] = tableController;
			}

			GeometryUtils.ArrangeBehavioursInRow(mCenter, new Vector2(3.4f, 3.4f), 0.68f,
				new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), itemTables);

			// Same self-removing handler as in SpawnItemTables. The first Consumed event from any
			// ornament table detaches it from every table.
			System.Action<ItemTableController> handle = null;
			handle = table =>
			{
				foreach (var other in itemTables)
				{
					other.Consumed -= handle;
				}
			};
			for (int i = 0; i < itemTables.Length; i++)
			{
				ItemTableController itemTable2 = itemTables[i];
				int ornamentId = ornaments[i].Id;
				itemTable2.PlaceItem(ItemKind.Ornament, ornamentId);
				itemTable2.Consumed += handle;
				itemTable2.ActiveTable();
			}
		}

		/// <summary>
		/// 放置老虎机
		/// </summary>
		/// <param name="room"></param>
		private void SpawnOneArmBandit(Room room)
		{
			var oneArmBandit =
				Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/OneArmBandit"));
			oneArmBandit.transform.position = room.WorldBounds.center;
			oneArmBandit.transform.parent = room.Tilemap.transform;
		}

		/// <summary>
		/// 放置炼金商店
		/// </summary>
		/// <param name="room"></param>
		private void SpawnShops(Room room)
		{
			// This MapDef carries only the current chapter and region indexes. It is what the
			// chest roll is based on.
			var mapConfig = new MapDef();
			mapConfig.mapId = new[] { ChapterIndex, RegionIndex };

			var shopTables = room.Tilemap.GetComponentsInChildren<ShopTableController>();
			// A room whose tilemap has no shop tables gets the shop prefab at its world-bounds
			// centre, and that prefab's tables are used instead.
			if (shopTables == null || shopTables.Length == 0)
			{
				var placeMarkerCenter = room.WorldBounds.center;
				var obj = Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/shop"));
				obj.transform.parent = room.Tilemap.transform;
				obj.transform.position = placeMarkerCenter;
				shopTables = obj.GetComponentsInChildren<ShopTableController>();
			}

			int index = 0;

			foreach (var shopTable in shopTables)
			{
				// Goods depend on each table's position in the GetComponentsInChildren result. The
				// first table holds a chest reward, the second ammo, the third a life flask, and
				// any further tables get nothing.
				switch (index)
				{
					case 0: //药水，宝箱
					{
						ChestResult reward = ConfigManager.Instance.GetChest(mapConfig);
						ChestReward chest = ConfigManager.Instance.OpenChest(Instance2.ChapterIndex,
							reward);
						shopTable.PlaceItem(chest);
					}
						break;
					case 1: //大炸弹
					{
						// Equal weights over two entries give index 0 or 1. Adding 1 gives ammo id
						// 1 or 2.
						int ammoId = RandomHelper.WeightedIndex(new float[] { 1f, 1f }) + 1;
						shopTable.PlaceItem(new ChestReward(ItemKind.Ammo, ammoId, 1, ItemQuality.white, null));
					}
						break;
					case 2: //生命水壶
					{
						// The flask id has no offset, so it is 0 or 1 with equal weight.
						int flaskId = RandomHelper.WeightedIndex(new float[] { 1f, 1f });
						shopTable.PlaceItem(new ChestReward(ItemKind.LifeFlask, flaskId, 1, ItemQuality.white, null));
					}
						break;
				}

				index++;
			}
		}

		/// <summary>
		/// 放置走私商人
		/// </summary>
		/// <param name="room"></param>
		private void SpawnSmuggleTrader(Room room)
		{
			var smuggleTrader =
				Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/SmuggleTrader"));
			smuggleTrader.transform.position = room.WorldBounds.center;
			smuggleTrader.transform.parent = room.Tilemap.transform;
		}

		/// <summary>
		/// 放置废物回收者
		/// </summary>
		/// <param name="room"></param>
		private void SpawnRecycleManNpc(Room room)
		{
			var recycleManNpc =
				Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/RecycleManNPC"));
			recycleManNpc.transform.position = room.WorldBounds.center;
			recycleManNpc.transform.parent = room.Tilemap.transform;
		}

		/// <summary>
		/// 放置黑医生
		/// </summary>
		/// <param name="room"></param>
		private void SpawnBlackDoctorNpc(Room room)
		{
			var blackDoctor =
				Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/BlackDoctorNPC"));
			blackDoctor.transform.position = room.WorldBounds.center;
			blackDoctor.transform.parent = room.Tilemap.transform;
		}

		/// <summary>
		/// 放置赌徒
		/// </summary>
		/// <param name="room"></param>
		private void SpawnGambleManNpc(Room room)
		{
			var gambleMan =
				Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/GambleManNPC"));
			gambleMan.transform.position = room.WorldBounds.center;
			gambleMan.transform.parent = room.Tilemap.transform;
		}

		/// <summary>
		/// 放置服饰修复员
		/// </summary>
		/// <param name="room"></param>
		private void SpawnReplaceOrnamentNpc(Room room)
		{
			var npc =
				Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/RepleceOrnamentNPC"));
			npc.transform.position = room.WorldBounds.center;
			npc.transform.parent = room.Tilemap.transform;
		}

		#endregion

		#region 随机每日挑战

		/// <summary>
		/// Rebuilds all three daily-challenge tables from the boss chapters. The same seed in rand
		/// with the same source tables gives the same boss picks.
		/// </summary>
		public void RandDailyChallengeConfig(System.Random rand)
		{
			// map config
			DailyChallengeChapters = new Dictionary<int, Dictionary<int, ChapterConfig>>();
			var bossChapters = GetChapters(ChapterType.Boss);
			// Only the first three boss chapters become challenge chapters, so GetChapters must
			// return at least three. Chapter i becomes upper index i+1 with lower index 1.
			for (int i = 0; i < 3; i++)
			{
				var mapdef = new Dictionary<int, ChapterConfig>();
				var chapter = bossChapters[i];
				var srcMap = chapterConfigs[chapter.Upper][chapter.Lower];
				// Picks one boss uniformly from the source chapter's BossConfig array. The new
				// chapter keeps that boss alone plus the source lighting.
				var bossConfig = srcMap.BossConfig[rand.Next(0, srcMap.BossConfig.Length)];
				var map = new ChapterConfig
				{
					Name = "每日挑战",
					ChapterUpper = i + 1,
					ChapterLower = 1,
					ChapterType = ChapterType.Boss,
					EnvironmentLightings = chapterConfigs[chapter.Upper][chapter.Lower].EnvironmentLightings,
					DisableLargeMap = false,
					BossConfig = new[]
					{
						bossConfig
					}
				};
				mapdef.Add(map.ChapterLower, map);
				DailyChallengeChapters.Add(map.ChapterUpper, mapdef);
			}

			// region config
			DailyChallengeRoutes = new Dictionary<int, Dictionary<int, Dictionary<MapSize, List<int>>>>();
			// Unlike the chapter loop, this runs over every boss chapter. For each one, it keeps
			// only the route entry whose key equals the chapter's Lower index and stores it under
			// region 1.
			for (int i = 0; i < bossChapters.Count; i++)
			{
				var chapter = bossChapters[i];
				var srcRegion = ChapterRouteTable[chapter.Upper];
				var regionNew = new Dictionary<int, Dictionary<MapSize, List<int>>>();
				foreach (var kv in srcRegion)
				{
					if (kv.Key == chapter.Lower)
					{
						regionNew.Add(1, kv.Value);
					}
				}

				DailyChallengeRoutes.Add(i + 1, regionNew);
			}

			// region def
			DailyChallengeRegions = new Dictionary<int, RegionDef>();
			// Region defs are looked up by the chapter's Upper index and renumbered to key i+1
			// with Chapter 1. Layout, link size and theme are copied over.
			for (int i = 0; i < bossChapters.Count; i++)
			{
				var chapter = bossChapters[i];
				var srcRegion = regionDefs[chapter.Upper];
				DailyChallengeRegions.Add(i + 1, new RegionDef
				{
					ChapterName = "每日挑战",
					RegionType = srcRegion.RegionType,
					Chapter = 1,
					RegionCount = srcRegion.RegionCount,
					LinkWidth = srcRegion.LinkWidth,
					LinkHeight = srcRegion.LinkHeight,
					ThemeType = srcRegion.ThemeType
				});
			}
		}

		#endregion

		#region 迷雾

		/// <summary>
		/// 设置迷雾数量
		/// </summary>
		/// <param name="fogConfigs"></param>
		private void SyncFogs(List<FogEntry> fogConfigs)
		{
			// Example: 5 entries and 3 renderers gives +2, so two fogs are acquired. 2 entries and
			// 3 renderers gives -1, so the last renderer is released.
			int amountMore = fogConfigs.Count - FogRenderers.Count;
			// 申请迷雾
			if (amountMore > 0)
			{
				for (int j = 0; j < amountMore; j++)
				{
					FogRenderers.Add(AcquireFog());
				}
			}
			// 归还迷雾
			else if (amountMore < 0)
			{
				for (int j = 0; j < -amountMore; j++)
				{
					// Removes from the end, so the renderers kept are the ones at lower indexes.
					// Those are reused in place for the first entries.
					var i = FogRenderers.Count - 1;
					ReleaseFog(FogRenderers[i]);
					FogRenderers.RemoveAt(i);
				}
			}

			// After the resize, renderer i is positioned for entry i, using the entry's weight as
			// the sprite's alpha.
			for (int i = 0; i < fogConfigs.Count; i++)
			{
				var config = fogConfigs[i];
				PositionFog(FogRenderers[i], config.Node, config.Direction, config.Weight);
			}
		}

		/// <summary>
		/// 清理地图的迷雾
		/// </summary>
		public void ClearMapFogs()
		{
			// Every active fog goes back to the pool before the list is emptied. The sprites are
			// deactivated and kept for later reuse, not destroyed.
			for (int i = 0; i < FogRenderers.Count; i++)
			{
				ReleaseFog(FogRenderers[i]);
			}
			FogRenderers.Clear();
		}

		/// <summary>
		/// 放置迷雾
		/// </summary>
		/// <param name="fog"></param>
		/// <param name="range">范围（地图）</param>
		/// <param name="direction"></param>
		/// <param name="alpha"></param>
		private void PositionFog(SpriteRenderer fog, EdgeAnchor range, Direction2 direction, float alpha)
		{
			const float extra = 14; // 沿当前摄像机位置向外扩充的距离

			// The camera's ground rectangle is read on every call, so fog placement follows where
			// the camera looks at that moment.
			var camRect = CameraController.Instance.GetCameraLookAtGroundRect(0f);
			var camSize = camRect.size;
			var rect = range.AreaRect; // 地图单位的范围

			Vector2 fogPos;
			// The fog is put half a camera size beyond the matching edge of the area and centred
			// on the camera along the other axis. Bottom, Left and Right are handled explicitly,
			// and any other value uses the top edge.
			switch (direction)
			{
				case Direction2.Left:
					fogPos = new Vector2(rect.xMin - (camSize.x / 2f), camRect.center.y);
					break;
				case Direction2.Bottom:
					fogPos = new Vector2(
						camRect.center.x,
						rect.yMin - (camSize.y / 2f));
					break;
				case Direction2.Right:
					fogPos = new Vector2(rect.xMax + (camSize.x / 2f), camRect.center.y);
					break;
				default:
					fogPos = new Vector2(camRect.center.x, rect.yMax + (camSize.y / 2f));
					break;
			}

			fog.transform.position = fogPos;
			var unitScale = fog.transform.localScale;
			// The sprite covers the camera view plus 14 units on each axis. Dividing by local
			// scale gives that world size, e.g. a 20×12 view at scale 2 gives size (17, 13).
			fog.size = new Vector2((camSize.x + extra) / unitScale.x, (camSize.y + extra) / unitScale.y);
			var tc = fog.color;
			tc.a = alpha;
			fog.color = tc;
		}

		private SpriteRenderer AcquireFog()
		{
			SpriteRenderer renderer;
			// A pooled sprite is reactivated and keeps its old parent. A new one is parented to
			// the camera so that it moves with the view.
			if (FogPool.Count > 0)
			{
				renderer = FogPool.Pop();
				renderer.gameObject.SetActive(true);
			}
			else
			{
				var fog = Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/Fog"));
				fog.transform.parent = CameraController.Instance.transform;
				renderer = fog.GetComponent<SpriteRenderer>();
			}

			return renderer;
		}

		private void ReleaseFog(SpriteRenderer renderer)
		{
			renderer.gameObject.SetActive(false);
			FogPool.Push(renderer);
		}

		#endregion

		#region 保存和读取地图配置

		/// <summary>
		/// save用
		/// </summary>
		/// <returns></returns>
		public RawMapConfig[] ToMapConfigData()
		{
			// Writes one record per room in room-index order, with the room kind, each door's
			// source map id, the grid position and the enemy count.
			var config = new RawMapConfig[Maps.RoomCount];
			for (int i = 0; i < Maps.RoomCount; i++)
			{
				var room = Maps.GetRoom(i);
				var mapConfigData = new RawMapConfig();
				mapConfigData.Type = (int) room.Kind;
				mapConfigData.Top = room.TopDoor.SourceMapId;
				mapConfigData.Bottom = room.BottomDoor.SourceMapId;
				mapConfigData.Left = room.LeftDoor.SourceMapId;
				mapConfigData.Right = room.RightDoor.SourceMapId;
				mapConfigData.MapName = room.Description;
				mapConfigData.X = room.GridPosition.X;
				mapConfigData.Y = room.GridPosition.Y;
				mapConfigData.SpawnTimes = room.EnemyCount;
				config[i] = mapConfigData;
			}

			return config;
		}

		/// <summary>
		/// 存档存储 - 返回路线方便下次存，保存当前wave对应的Map下标。
		/// </summary>
		/// <returns></returns>
		public IntListRecord[] ToRouteConfigSave()
		{
			if (RouteRoot == null)
			{
				return null;
			}

			// The callback collects every node it is given and returns true. Node order in the
			// flat list is the traversal order, and the saved indexes depend on it.
			var nodes = new List<TreeNode<MapDefinition>>();
			RouteRoot.Traverse(result =>
			{
				nodes.Add(result);
				return true;
			});

			// 存储
			if (nodes.Count > 0)
			{
				var configs = new IntListRecord[nodes.Count];
				for (int i = 0; i < nodes.Count; i++)
				{
					var item = nodes[i];
					var qc = new IntListRecord
					{
						Index = (int) item.Value.Chapter,
						IsLocked = item == CurrentRouteNode
					};
					// Leaf nodes keep Ids unset. Example: if the traversal yields root, A, B, with
					// A and B as the root's children, the root's Ids are [1, 2].
					if (item.ChildCount > 0)
					{
						qc.Ids = new int[item.ChildCount];
						for (int j = 0; j < item.ChildCount; j++)
						{
							// Children are matched by reference. A child that is missing from the
							// flattened list would store -1.
							qc.Ids[j] = nodes.FindIndex(o => o == item[j]);
						}
					}

					configs[i] = qc;
				}

				return configs;
			}

			return null;
		}

		/// <summary>
		/// 档案存储 - 返回路线方便下次存，保存当前wave对应的Map下标。
		/// </summary>
		/// <returns></returns>
		public RouteNodeDefinition[] ToRouteConfigArchive()
		{
			// Same flattening and child-index scheme as ToRouteConfigSave, written into
			// RouteNodeDefinition records for the archive form.
			if (RouteRoot == null)
			{
				return null;
			}

			var nodes = new List<TreeNode<MapDefinition>>();
			RouteRoot.Traverse(result =>
			{
				nodes.Add(result);
				return true;
			});

			// 存储
			if (nodes.Count > 0)
			{
				var configs = new RouteNodeDefinition[nodes.Count];
				for (int i = 0; i < nodes.Count; i++)
				{
					var item = nodes[i];
					var qc = new RouteNodeDefinition
					{
						Index = (int) item.Value.Chapter,
						IsLocked = item == CurrentRouteNode
					};
					if (item.ChildCount > 0)
					{
						qc.Ids = new int[item.ChildCount];
						for (int j = 0; j < item.ChildCount; j++)
						{
							qc.Ids[j] = nodes.FindIndex(o => o == item[j]);
						}
					}

					configs[i] = qc;
				}

				return configs;
			}

			return null;
		}

		/// <summary>
		/// 返回下一次记忆路线的存储用
		/// </summary>
		/// <returns></returns>
		public GridCoord[] ToNextRouteSave()
		{
			// Each entry of NextRouteMap becomes one pair, with the key as X and the value as Y.
			// Order follows the map's enumeration.
			var list = new List<GridCoord>(NextRouteMap.Count);
			foreach (var pair in NextRouteMap)
			{
				list.Add(new GridCoord {X = pair.Key, Y = pair.Value});
			}

			return list.ToArray();
		}

		/// <summary>
		/// 返回下一次记忆路线的存储用(档案用)
		/// </summary>
		/// <returns></returns>
		public MapEntryRecord[] ToNextRouteArchive()
		{
			var list = new List<MapEntryRecord>(NextRouteMap.Count);
			foreach (var pair in NextRouteMap)
			{
				list.Add(new MapEntryRecord {X = pair.Key, Y = pair.Value});
			}

			return list.ToArray();
		}

		#endregion

		#region 依照类型查询地图

		/// <summary>
		/// Returns room indexes, not rooms, in ascending order. The list is empty when no room has
		/// that kind.
		/// </summary>
		public List<int> GetMapByType(MapCellType type)
		{
			var list = new List<int>();
			for (int i = 0; i < Maps.RoomCount; i++)
			{
				if (Maps.GetRoom(i).Kind == type)
				{
					list.Add(i);
				}
			}

			return list;
		}

		#endregion

		#region 协程

		/// <summary>
		/// 延时调用
		/// </summary>
		/// <param name="delay"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		private IEnumerator DelayedCall(float delay, Action action)
		{
			yield return new WaitForSeconds(delay);
			action();
		}

		#endregion

		#region 算法

		private void ComputeGridBounds()
		{
			// 计算所有网格的中心范围
			float minx, miny;
			// The minimums start at float.MaxValue and the maximums at float.MinValue, so the
			// first room always sets all four.
			minx = miny = float.MaxValue;
			float maxx, maxy;
			maxx = maxy = float.MinValue;

			// Each room's bounds are moved inward by half a cell, so the minimum and maximum
			// describe centres of edge cells, not the outer edges.
			Vector2 mapOffset = Maps.Grid.CellSize / 2f;

			// 获取最小最大的位置
			for (int i = 0; i < Maps.RoomCount; i++)
			{
				var rect = Maps.GetRoom(i).WorldBounds;
				Vector2 minCenter = rect.min + mapOffset;
				Vector2 maxCenter = rect.max - mapOffset;

				if (minCenter.x < minx)
				{
					minx = minCenter.x;
				}

				if (minCenter.y < miny)
				{
					miny = minCenter.y;
				}

				if (maxCenter.x > maxx)
				{
					maxx = maxCenter.x;
				}

				if (maxCenter.y > maxy)
				{
					maxy = maxCenter.y;
				}
			}

			// Origin gets the lowest cell centre and Pivot the highest cell centre over all rooms.
			Maps.Grid.Origin = new Vector2(minx, miny);
			Maps.Grid.Pivot = new Vector2(maxx, maxy);

			Point2D topLeft = Maps.Grid.ToCell(minx, miny);
			Point2D bottomRight = Maps.Grid.ToCell(maxx, maxy);

			// Both ends are inclusive, so columns 0 to 2 from ToCell give an array with three
			// columns.
			Maps.Grid.Cells =
				new byte[bottomRight.X - topLeft.X + 1, bottomRight.Y - topLeft.Y + 1];

			// 补充路
			for (int i = 0; i <= Maps.Grid.Cells.GetUpperBound(1); i++)
			{
				for (int j = 0; j <= Maps.Grid.Cells.GetUpperBound(0); j++)
				{
					UpdateMapGridInfo(j, i);
				}
			}
		}

		#endregion
	}
}
