/*
 * Fills each generated room with its contents: the boss, reward tables, shops, NPCs, loose drops,
 * an extra collider and a trap tilemap. Each method takes one Room, loads its prefab from the
 * asset bundles, parents it under that room's Tilemap and centres it on the room's WorldBounds.
 * Rewards are drawn from the config, pool and price singletons, using the current chapter, region
 * and stage indices. Random choices use either UnityEngine.Random or RandomHelper, so a room's
 * contents vary between runs unless those generators are seeded.
 */
using System.Collections;
using System.Collections.Generic;
using CreativeSpore.SuperTilemapEditor;
using DG.Tweening;
using Rebellion.AssetBundles;
using Rebellion.Item;
using Rebellion.UI;
using UnityEngine;
using RandomHelper = Utils.RandomHelper;
using System;

namespace Rebellion
{
	public partial class MapSystem :  MonoBehaviour
	{
		void SpawnBoss(Room map)
		{
			// The boss config list is chosen by game mode and then indexed by StageIndex, so each
			// mode's chapter config needs an entry for every stage it reaches.
			ChapterBossConfig chapterBossConfig;
			if (GameController.Instance.GameMode == GameMode.Daily)
				chapterBossConfig = GetCurrentDailyChapterConfig().BossConfig[StageIndex];
			else
				chapterBossConfig = GetCurrentNormalChapterConfig().BossConfig[StageIndex];
			Transform boss = UnityEngine.Object.Instantiate(chapterBossConfig.BossPrefab).transform;
			boss.parent = MapParent.transform;
			Vector2 originPosition = chapterBossConfig.BossOriginPosition;
			// When the room is activated, the boss's configured x is mirrored. For example, (4, 2)
			// becomes (-4, 2) before conversion.
			originPosition = new Vector3(map.IsActivated?-originPosition.x:originPosition.x, originPosition.y);
			// The config position is in tilemap-local space, and the tilemap's local-to-world
			// matrix turns it into a world position.
			boss.position = map.Tilemap.transform.localToWorldMatrix.MultiplyPoint3x4(originPosition);

			// Boss and room are linked in both directions before InitSettings runs, so
			// initialisation can already reach its Map.
			BossController bossController = boss.GetComponentInChildren<BossController>();
			map.Boss = bossController;
			bossController.Map = map;

			bossController.InitSettings();
		}

		void SpawnUpgradeTable(Room map)
		{
			Vector2 center = map.WorldBounds.center;
			GameObject upgradeTable = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/UpgradeTable"));
			// Parenting under the room's tilemap makes the table move with the room and be
			// destroyed with it.
			upgradeTable.transform.parent = map.Tilemap.transform;
			upgradeTable.transform.position = center;
		}

		void SpawnRoomReward(Room map)
		{
			// Unity's integer Range excludes its upper bound, so this yields 0 or 1 with equal
			// odds.
			int toodChance = UnityEngine.Random.Range(0, 2);
			switch (toodChance)
			{
				case 0:
					Vector2 center = map.WorldBounds.center;
					GameObject ItemTable = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/ItemTable"));
					ItemTable.transform.parent = map.Tilemap.transform;
					ItemTable.transform.position = center;

					var itemTableController = ItemTable.GetComponent<ItemTableController>();
					// PlaceItem comes before ActiveTable, so the table already holds its item when
					// it is activated.
					itemTableController.PlaceItem();
					itemTableController.ActiveTable();

					break;
				case 1:
					var healthGroup = new LinkedHealthGroup();
					center = map.WorldBounds.center;
					// Horizontal spacing between the three health NPCs. One sits at the centre,
					// one 2 units left and one 2 units right.
					var oS = new Vector2(2f, 0f);

					GameObject healthNpc = AssetBundleManager.LoadAsset<GameObject>("map/HealthNPC");
					healthGroup.First = UnityEngine.Object.Instantiate(healthNpc);
					healthGroup.Second = UnityEngine.Object.Instantiate(healthNpc);
					healthGroup.Third = UnityEngine.Object.Instantiate(healthNpc);
					// All three NPCs share this single delegate bound to one LinkedHealthGroup, so
					// picking up any of them calls ShareInvulnerability on the same group that
					// references all three.
					Action<UnitController> onTalkWithNPC = healthGroup.ShareInvulnerability;

					healthGroup.First.transform.parent = map.Tilemap.transform;
					healthGroup.First.transform.position = center;
					// Tiers 0, 1 and 2 go to the centre, left and right NPC respectively.
					healthGroup.First.GetComponent<HealthNPC>().Tier = 0;
					healthGroup.First.GetComponentInChildren<Pickable>().PickedUpEvent += onTalkWithNPC;

					healthGroup.Second.transform.parent = map.Tilemap.transform;
					healthGroup.Second.transform.position = center - oS;
					healthGroup.Second.GetComponent<HealthNPC>().Tier = 1;
					healthGroup.Second.GetComponentInChildren<Pickable>().PickedUpEvent += onTalkWithNPC;

					healthGroup.Third.transform.parent = map.Tilemap.transform;
					healthGroup.Third.transform.position = center + oS;
					healthGroup.Third.GetComponent<HealthNPC>().Tier = 2;
					healthGroup.Third.GetComponentInChildren<Pickable>().PickedUpEvent += onTalkWithNPC;

					return;
				case 2:
					ItemPriceStruct itemPriceStruct = ConfigManager.Instance.ItemPrices.FindItemPrice(new Chapter(chapterIndex, CurrentChapterLower));
					DropItemManager.SpawnCoins(map.WorldBounds.center, itemPriceStruct.Base, null, Vector3.zero, 3f);
					break;
				default:
					return;
			}
		}


		void SpawnSumReflectNpc(Room map)
		{
			Vector2 center = map.WorldBounds.center;

			GameObject sumReplectAbNPC = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/sumReplectAbNPC"));
			sumReplectAbNPC.transform.parent = map.Tilemap.transform;
			sumReplectAbNPC.transform.position = center;
		}


		void StockShopTables(Room map)
		{
			var mapDef = new MapDef();
			// The chapter and region indices identify which chest tables the config lookups below
			// use.
			mapDef.mapId = new int[] { ChapterIndex, RegionIndex };



			// Tables already placed in the room's tilemap are reused. The supermarket prefab is
			// spawned only when none exist.
			ShopTableController[] cTables = map.Tilemap.GetComponentsInChildren<ShopTableController>();

			if (cTables == null || cTables.Length == 0)
			{
				Rect mCBounds = map.WorldBounds;
				Vector2 cCenter = mCBounds.center;

				GameObject goSM = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/supermarket"));
				goSM.transform.parent = map.Tilemap.transform;
				goSM.transform.position = cCenter;

				// Passing true also collects tables on inactive children of the prefab.
				cTables = goSM.GetComponentsInChildren<ShopTableController>(true);
			}

			List<ChestReward> otherItemList = new List<ChestReward>();
			var qualityItemCountList = new Dictionary<ItemQuality, List<ChestReward>>();
			// Rolls three chest rewards and groups them by quality. Only the quality and count of
			// each group are used: the next loop turns them into weapon ids.
			for (int i = 0; i < 3; i++)
			{
				var chest = ConfigManager.Instance.GetChest(mapDef, null, false);
				// Temporary rooms roll with the BetterChest quality multiplier, all others with
				// NormalChest.
				var multQuality = CurrentUnit.IsTempRoom
					? ConfigManager.Instance.BetterChest
					: ConfigManager.Instance.NormalChest;

				var itemEntry = ChestGenerator.RollChestReward(chest, multQuality);
				if (!qualityItemCountList.TryGetValue(itemEntry.Quality, out var qList))
				{
					qList = new List<ChestReward>();
					qualityItemCountList.Add(itemEntry.Quality, qList);
				}
				qList.Add(itemEntry);
			}

			foreach (var pair in qualityItemCountList)
			{
				// For each quality, asks the choice pool for as many weapon ids as rewards of that
				// quality were rolled. For example, two gold and one white roll give two gold and
				// one white weapon ids.
				var twoWeaponIdList = Singleton<NpcChoicePool>.Instance.GetModeDataByTypeWeapon(1, pair.Key, pair.Value.Count);
				foreach (var weponId in twoWeaponIdList)
				{
					otherItemList.Add(new ChestReward(Item.ItemKind.Weapon, weponId, 1, pair.Key, new KVLib.KeyValue[3]));
				}
			}

			// Tables are stocked by their GameObject name. Any name other than the four listed
			// takes a weapon from otherItemList.
			foreach (var cTable in cTables)
			{
				var nameC = cTable.gameObject.name;
				switch (nameC)
				{
					case "Left":
						var chest = ConfigManager.Instance.GetChest(mapDef,
							new[]
							{
								new ChestItemRequest() {ItemKind = Item.ItemKind.Ability, Weight = 1f},
							}, false);

						// The Left table gets one reward from a chest restricted to abilities.
						ChestReward actFlask = ConfigManager.Instance.OpenChest(Instance2.ChapterIndex, chest, false);
						cTable.PlaceItem(actFlask);
						break;
					case "Right":
						OrnamentData ornamentConfig = Singleton<OrnamentCollection>.Instance.PickOrnaments(0, 1, 0)[0];
						ChestReward ornament = new ChestReward()
						{
							ItemType = Item.ItemKind.Ornament,
							Id = ornamentConfig.Id,
							Count = 1,
							Quality = ItemQuality.white
						};
						cTable.PlaceItem(ornament);
						break;
					case "LeftTop":
						// Flask id is index 0 or 1, picked with equal weight.
						var flaskId = RandomHelper.WeightedIndex(new float[] { 1f, 1f });
						cTable.PlaceItem(new ChestReward()
						{
							ItemType = Item.ItemKind.LifeFlask,
							Id = flaskId
						});
						break;
					case "RightTop":
						int ammoIndex = RandomHelper.WeightedIndex(new float[] { 1f, 1f });
						// Ammo id is the index plus one, giving 1 or 2.
						int ammoId = ammoIndex + 1;
						cTable.PlaceItem(new ChestReward()
						{
							ItemType = Item.ItemKind.Ammo,
							Id = ammoId
						});
						break;
					default:
						// Takes from the end of the list and removes it, so each such table gets a
						// different weapon. There must be no more of these tables than entries
						// gathered above.
						cTable.PlaceItem(otherItemList[otherItemList.Count - 1]);
						otherItemList.RemoveAt(otherItemList.Count - 1);
						break;
				}
			}
		}

		void ScatterRewardDrops(Room map)
		{
			Rect mCBounds = map.WorldBounds;
			// The ability row starts 3 units left and 2 up from the room centre.
			Vector2 cCenter = mCBounds.center + new Vector2(-3f, 2f);
			var randomInts = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(2);
			for (int i = 0; i < randomInts.Count; i++)
			{
				var itemId = ConfigManager.Instance.GetRandomItemAbilityId(randomInts[i].Key);
				// Each ability is spaced 2 units to the right of the previous one, e.g. x offsets
				// -3 and -1 for two draws.
				DropItemManager.DropAbility(cCenter + new Vector2(2f * i, 0f), itemId, Vector3.zero, false);
			}

			var orinamenBase = Singleton<OrnamentCollection>.Instance.PickOrnaments(0, 1, 0)[0];
			// The ornament drops at the exact room centre, below the ability row.
			DropItemManager.DropOrnament(mCBounds.center, orinamenBase.Id, Vector3.zero);
		}

		void AddNeighborCollider(Room map)
		{

			// Walks the Direction2 values from Left through Top in enum order.
			for (var direction = Direction2.Left; direction <= Direction2.Top; direction++)
			{
				var eachConnect = map.GetDoor(direction);
				// A SourceMapId of -1 means no room is connected on that side.
				if (eachConnect.SourceMapId == -1) continue;
				var connectM = Maps.GetRoom(eachConnect.SourceMapId);
				// Neighbours of kind Destination do not count.
				if (connectM.Kind == MapCellType.Destination) continue;


				GameObject safeRegion = new GameObject("Collider");
				safeRegion.tag = Tags.ObjectTag;
				safeRegion.layer = GameLayers.ObjectLayer;
				safeRegion.transform.parent = map.Tilemap.transform;
				safeRegion.transform.position = map.WorldBounds.center;
				// The collider's GameObject is placed at the room centre, so a zero offset keeps
				// the box centred on the room.
				var c2d = safeRegion.AddComponent<BoxCollider2D>();

				c2d.offset = Vector2.zero;

				// The box extends past the room by three cells in total on each axis. For example,
				// 20x12 bounds with 1x1 cells give 23x15.
				c2d.size = map.WorldBounds.size + Layout.CellSize * 3.0f;
				// Returns after the first qualifying neighbour, so a room gets at most one such
				// collider.
				return;

			}


		}

		void StockAmmoAndFlasks(Room map)
		{
			var mapDef = new MapDef();
			mapDef.mapId = new int[] { ChapterIndex, RegionIndex };

			ShopTableController[] cTables = map.Tilemap.GetComponentsInChildren<ShopTableController>();

			if (cTables == null || cTables.Length == 0)
			{
				Vector2 cCenter = map.WorldBounds.center;
				GameObject goSM = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/shop"));
				goSM.transform.parent = map.Tilemap.transform;
				goSM.transform.position = cCenter;

				// Without the includeInactive flag, only tables on active children of the shop
				// prefab are found.
				cTables = goSM.GetComponentsInChildren<ShopTableController>();
			}

			foreach (var cTable in cTables)
			{
				// Each table independently gets ammo or a flask with equal odds.
				var goNum = RandomHelper.WeightedIndex(new float[] { 0.5f, 0.5f });
				switch (goNum)
				{
					case 0:
						// Weights 7 to 3 favour index 0 as the ammo id.
						var ammoId = RandomHelper.WeightedIndex(new float[] { 7f, 3f });
						cTable.PlaceItem(new ChestReward(Item.ItemKind.Ammo, ammoId, 1, ItemQuality.white, null));
						break;
					case 1:
						// Weights 8 to 2 favour index 0 as the flask id.
						var flaskId = RandomHelper.WeightedIndex(new float[] { 8f, 2f });
						cTable.PlaceItem(new ChestReward(Item.ItemKind.LifeFlask, flaskId, 1, ItemQuality.white, null));
						break;
				}
			}

		}

		void SpawnSacrificedTable(Room map)
		{
			Vector2 center = map.WorldBounds.center;
			GameObject upgradeTable = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/SacrificedTable"));
			upgradeTable.transform.parent = map.Tilemap.transform;
			upgradeTable.transform.position = center;
			upgradeTable.GetComponent<SacrificedTable>();

		}

		void SpawnSacrificedNpc(Room map)
		{

			Vector2 cCenter = map.WorldBounds.center;
			GameObject sNPC =  Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/SacrificedNPC"));
			sNPC.transform.parent = map.Tilemap.transform;
			sNPC.transform.position = cCenter;
			sNPC.GetComponent<SacrificedTable>();
		}



		/// <summary>
		/// Offers one reward id, chosen at random from the listed candidates that the NPC choice
		/// pool reports as unlocked.
		/// </summary>
		void SpawnLittleRedHatGirl(Room map)
		{
			Vector2 cCenter = map.WorldBounds.center;
			GameObject go = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/LittleRedHatGirlNPC"));
			go.transform.parent = map.Tilemap.transform;
			go.transform.position = cCenter;

			var redNpc = go.GetComponent<LittleRedHatGirlNPC>();
			int[] nomralIdList = new[] { 10072, 10073, 10074, 10109, 10092, 10100, 10102, 10103, 10146, 10144, 10147, 10148, 10141, 10068 };
			nomralIdList = Singleton<NpcChoicePool>.Instance.FilterUnlocked(nomralIdList);
			int rewId = RandomHelper.Sample(nomralIdList, 1)[0];
			redNpc.Init(rewId);
		}


		void DropCurrencyReward(Room map)
		{
			Vector2 cCenter = map.WorldBounds.center;
			int chackBase = 2;
			if (RandomHelper.WeightedIndex(new float[] { 1f, 1f }) == 0)
			{
				chackBase = 3;
				GameObject coinTrap = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/CoinTrap"));
				// The trap is spawned only on this branch, and that branch also raises the
				// multiplier from 2 to 3.
				coinTrap.transform.parent = map.Tilemap.transform;
				coinTrap.transform.position = cCenter;
			}
			ItemPriceStruct itemPriceStruct = ConfigManager.Instance.ItemPrices.FindItemPrice(new Chapter(chapterIndex, CurrentChapterLower));
			// The bag holds the chapter's base price times the multiplier. For example, base 10
			// gives 20 without the trap and 30 with it.
			DropItemManager.DropCoinBag(cCenter, itemPriceStruct.Base * chackBase, null, Vector3.zero, 0.5f);
		}


		void DisableRoomTrigger(Room map)
		{
			map.IsMapVisible = false;
		}


		/// <summary>
		/// The reward is one id sampled from the listed candidates after the ornament collection
		/// filters out locked ones.
		/// </summary>
		void SpawnAlchemistNpc(Room map)
		{
			Vector2 cCenter = map.WorldBounds.center;
			GameObject goAlchemistNPC = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/AlchemistNPC"));
			goAlchemistNPC.transform.parent = map.Tilemap.transform;
			goAlchemistNPC.transform.position = cCenter;
			var alchemistNpcController = goAlchemistNPC.GetComponent<AlchemistNPC>();
			int[] nomralIdList = new[]
			{
				2, 4, 34, 5, 6, 9, 10, 11, 12, 14, 15, 18, 19, 21, 20, 33, 35, 22, 23, 24, 25, 26
				, 27, 28, 16, 29, 31
				, 30, 32, 1, 72, 3, 7, 13, 8
			};

			nomralIdList = Singleton<OrnamentCollection>.Instance.FilterUnlocked(nomralIdList);
			int rewId = RandomHelper.Sample(nomralIdList, 1)[0];

			alchemistNpcController.Init(rewId);

		}
		void SpawnAngleNpc(Room map)
		{
			Vector2 cCenter = map.WorldBounds.center;
			GameObject goAngleNPC = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/AngleNpc"));

			goAngleNPC.transform.parent = map.Tilemap.transform;
			goAngleNPC.transform.position = cCenter;
			var AngleControllerNpc = goAngleNPC.GetComponent<AngleNpcController>();
			int[] nomralIdList = new[] { 40, 41, 43, 35 };

			nomralIdList = Singleton<RandomItemAbilityPool>.Instance.FilterUnlockedIds(nomralIdList);
			int rewId = RandomHelper.Sample(nomralIdList, 1)[0];

			// Besides the ability id, the NPC is also given one ornament picked from the
			// collection.
			int ornameenId2 = Singleton<OrnamentCollection>.Instance.PickOrnaments(0, 1, 0)[0].Id;
			AngleControllerNpc.Init(rewId, ornameenId2);
		}

		void SpawnDevilNpc(Room map)
		{
			Vector2 cCenter = map.WorldBounds.center;
			GameObject godevilNPC = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/DevilNPC"));
			godevilNPC.transform.parent = map.Tilemap.transform;
			godevilNPC.transform.position = cCenter;
			var DevilControllerNpc = godevilNPC.GetComponent<DevilNPC>();
			int[] nomralIdList1 = new[] { 17, 34, 36, 37, 27, 26, 42 };
			nomralIdList1 = Singleton<RandomItemAbilityPool>.Instance.FilterUnlockedIds(nomralIdList1);
			int[] nomralIdList2 = new[] { 1, 2, 3, 19, 6, 10, 7 };
			nomralIdList2 = Singleton<RandomItemAbilityPool>.Instance.FilterUnlockedIds(nomralIdList2);
			// Init receives two ids in order: index 0 from the first pool and index 1 from the
			// second, each filtered to unlocked entries.
			int[] rewId = new int[2];
			rewId[0] = RandomHelper.Sample(nomralIdList1, 1)[0];
			rewId[1] = RandomHelper.Sample(nomralIdList2, 1)[0];
			DevilControllerNpc.Init(rewId);
		}

		void SpawnDeathTable(Room map)
		{
			GameObject DeathTableGo = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/DeathTable"));
			DeathTableGo.transform.parent = map.Tilemap.transform;
			DeathTableGo.transform.position = map.WorldBounds.center;

			// Equal odds of offering a weapon (0) or an ornament (1). Each branch resolves its
			// sampled id into full item data before calling the matching Init overload.
			var value = RandomHelper.WeightedIndex(new float[] { 1f, 1f });
			var DeathTable = DeathTableGo.GetComponent<DeathTable>();
			switch (value)
			{
				case 0:
					int[] nomralIdList = new[] { 10143, 10141, 10142 };
					nomralIdList = Singleton<NpcChoicePool>.Instance.FilterUnlocked(nomralIdList);
					int rewId = RandomHelper.Sample(nomralIdList, 1)[0];
					WeaponData weaponItemData = ConfigManager.Instance.GetWeaponItemData(rewId);
					DeathTable.Init(weaponItemData);
					break;
				case 1:
					nomralIdList = new[] { 4, 15, 34, 16, 32 };
					nomralIdList = Singleton<OrnamentCollection>.Instance.FilterUnlocked(nomralIdList);
					rewId = RandomHelper.Sample(nomralIdList, 1)[0];
					OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(rewId);
					DeathTable.Init(ornamentData);
					break;
			}
		}

		void StockFoxyShop(Room map)
		{
			var mapDef = new MapDef();
			mapDef.mapId = new int[] { ChapterIndex, RegionIndex };

			ShopTableController[] cTables = map.Tilemap.GetComponentsInChildren<ShopTableController>();

			if (cTables == null || cTables.Length == 0)
			{
				Vector2 cCenter = map.WorldBounds.center;
				GameObject goSM = Instantiate(AssetBundleManager.LoadAsset<GameObject>("map/foxyshop"));
				goSM.transform.parent = map.Tilemap.transform;
				goSM.transform.position = cCenter;

				cTables = goSM.GetComponentsInChildren<ShopTableController>();
			}

			foreach (var cTable in cTables)
			{
				// Every table found is flagged as a foxy shop before being stocked.
				cTable.isFoxyShop = true;
				var nameC = cTable.gameObject.name;

				// The Left table gets a flask at price 0 set through SetPrice. Every other table
				// gets ammo with Price assigned directly as 50.
				switch (nameC == "Left" ? 0 : 1)
				{
					case 0:

						cTable.PlaceItem(new ChestReward(Item.ItemKind.LifeFlask, 1, 1, ItemQuality.white, null));
						cTable.SetPrice(0);
						cTable.PriceType = 0;
						break;
					case 1:

						cTable.PlaceItem(new ChestReward(Item.ItemKind.Ammo, 2, 1, ItemQuality.white, null));
						cTable.Price = 50;
						cTable.PriceType = 0;
						break;

				}
			}

		}

		void RunAfterDelay(Room map)
		{
			// The callback object carries this MapSystem and the room, so PlaceShops runs later
			// against the same room.
			Action placeShops = new DelayedCallback() { Owner = this, Node = map }.PlaceShops;
			// The coroutine runs on the GameController instance rather than on this component, so
			// its lifetime follows that object.
			GameController.Instance.StartCoroutine(DelayThenInvoke(3f, placeShops));
		}

		IEnumerator DelayThenInvoke(float delay, Action callback)
		{
			// Returns the iterator object directly, with the delay and callback stored as its
			// properties.
			return new DelayedCallbackIterator(0) { Delay = delay, Callback = callback };
		}

		void PlaceRoomTilemap(Room map)
		{
			// The prefab name is derived from the chapter. For example, chapter 2 gives "Trap1",
			// and chapter 3 gives "Trap2" or, half the time, "Trap3".
			string prefabName = "Trap" + (ChapterIndex - 1);
			if (ChapterIndex == 3 && UnityEngine.Random.value < .5f)
				prefabName = "Trap3";

			GameObject mapPrefab = Instantiate(AssetBundleManager.LoadAsset<GameObject>(MAPBUNDLEFILENAME + 1, prefabName));
			mapPrefab.transform.parent = map.Tilemap.transform;

			Rect originBound;
			var tlMap = mapPrefab.GetComponent<Tilemap>();
			// A prefab with its own Tilemap is measured directly. Otherwise it is measured as a
			// TilemapGroup.
			if (tlMap)
				originBound = CalcMapBounds(tlMap).WorldRect;
			else
				originBound = CalcMapGroupBounds(mapPrefab.GetComponent<TilemapGroup>());

			// Subtracting the min corner from the centre gives the half-size of each bounds, so
			// the offset compares half-sizes rather than positions.
			Vector2 originCentre = originBound.center - new Vector2(originBound.xMin, originBound.yMin);
			Rect targetBounds = map.WorldBounds;
			Vector2 targetCenter = targetBounds.center - new Vector2(targetBounds.xMin, targetBounds.yMin);

			Vector2 offset = originCentre - targetCenter;
			var offsetX = offset.x / Layout.CellSize.x;
			var offsetY = offset.y / Layout.CellSize.y;
			// Keeps only the fractional part of the half-size difference in cells, which is
			// non-negative even for negative offsets.
			var adjustedValueX = offsetX - Mathf.Floor(offsetX);
			var adjustedValueY = offsetY - Mathf.Floor(offsetY);

			// A fraction of about 0.5 means the prefab and room differ by an odd number of cells,
			// so the prefab is shifted half a cell to stay on the grid. For example, 10 vs 13
			// cells wide gives -1.5, fraction 0.5, and a +0.5 cell shift.
			if (Mathf.Abs(adjustedValueX - 0.5f) < 0.01f)
				adjustedValueX = 0.5f;
			else
				adjustedValueX = 0;

			if (Mathf.Abs(adjustedValueY - 0.5f) < 0.01f)
				adjustedValueY = 0.5f;
			else
				adjustedValueY = 0;

			mapPrefab.transform.position = map.WorldBounds.center + new Vector2(adjustedValueX * Layout.CellSize.x, adjustedValueY * Layout.CellSize.y);


			// Three equal weights: a life flask, a weapon chest or a coin bag.
			var normalValue = RandomHelper.WeightedIndex(new float[] { 50f, 50f, 50f });
			switch (normalValue)
			{
				case 0:
					DropItemManager.DropLifeFlask(map.WorldBounds.center, Vector3.zero, 0);
					break;
				case 1:

					var mapDef = new MapDef();
					mapDef.mapId = new int[] { ChapterIndex, RegionIndex };
					Unit2 userData = GameController.Instance.HeroEntity;
					Vector2 boundBoxCenter = map.WorldBounds.center;
					ChestItemRequest[] parameterCategories = new[]
					{
						new ChestItemRequest()
						{
							ItemKind = Item.ItemKind.Weapon,
							Weight = 1f
						}
					};
					// The chest is requested with weapons as the only category, and the current
					// room's temporary flag is passed in.
					ChestController nc = ConfigManager.Instance.GetChestObject(mapDef, parameterCategories, CurrentUnit.IsTempRoom);
					nc.transform.parent = map.Tilemap.transform;
					nc.transform.position = boundBoxCenter;

					// The chest is upgraded only when a hero exists and carries the
					// BetterTreasureBox status.
					if (userData != null && userData.Statuses.HasFlag(UnitState2.BetterTreasureBox))
						nc.Upgrade();
					break;
				case 2:
					ItemPriceStruct itemPriceStruct = ConfigManager.Instance.ItemPrices.FindItemPrice(new Chapter(chapterIndex, CurrentChapterLower));
					// The coin bag holds the chapter's base price with no multiplier.
					DropItemManager.DropCoinBag(map.WorldBounds.center, itemPriceStruct.Base, null, Vector3.zero, 0.5f);
					break;
				default:
					break;
			}
		}
	}
}
