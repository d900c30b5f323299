/*
 * Populates the rooms of an already generated level with their props, NPCs, chests and encounters.
 * SpawnLinkedItems and SpawnMapItems read the current route node's FollowItems, MapItems and
 * MapTypeItems lists and instantiate asset-bundle prefabs into the rooms those entries select.
 * They use FindPointEmpty to look for free spots for the MapItems and MapTypeItems placements.
 * ProcessCells walks every room by index and dispatches on its Kind to one handler. Most handlers
 * load a prefab, parent it under the room's Tilemap and place it at the centre of WorldBounds. The
 * chest, destination, shop and gamble handlers also build a MapDef from ChapterIndex and
 * RegionIndex to request chests or rewards from ConfigManager, so Maps, CurrentRouteNode and both
 * indices must be set before any of these run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using KVLib;
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;
using Utils;
using Algorithms;
using Random = UnityEngine.Random;

namespace Rebellion
{
    /// <summary>
    /// 关卡生成系统
    /// </summary>
    public partial class MapSystem : MonoBehaviour
    {
        /// <summary>
        /// For each FollowItems entry, resolves a pair of room indices to a link room with
        /// GetLinkByMapIndex and spawns the entry's prefab at the centre of that room's AreaRect.
        /// Nothing happens when the node has no FollowItems.
        /// </summary>
        private void SpawnLinkedItems()
        {
            // 随机道具
            if (CurrentRouteNode.Value.FollowItems != null)
            {
                foreach (var ableToFollow in CurrentRouteNode.Value.FollowItems)
                {
                    // With Reverse set, the first index is counted back from the first Destination
                    // room and the second from the last room. For example, with the Destination at
                    // room 9, RoomCount 12, MapIndex1 2 and MapIndex2 1, the call gets 7 and 10.
                    // Reverse needs at least one Destination room.
                    int index = GetLinkByMapIndex(ableToFollow.Reverse?Maps.GetRoomIndicesOfType(MapCellType.Destination)[0]-ableToFollow.MapIndex1 : ableToFollow.MapIndex1,
                        ableToFollow.Reverse?Maps.RoomCount - 1-ableToFollow.MapIndex2 : ableToFollow.MapIndex2);
                    // -1 means no link room exists for that pair, so the entry is skipped without
                    // any error.
                    if (index != -1)
                    {
                        var map = Maps.GetRoomObject(index);
                        var prefab1 = AssetBundleManager.LoadAsset<GameObject>(ableToFollow.ItemPrefab);
                        var item = Instantiate(prefab1);
                        // Linked items go under the room's TargetGroup rather than its Tilemap,
                        // placed at the room's AreaRect centre with no free-space check.
                        item.transform.SetParent(map.TargetGroup.transform);
                        item.transform.position = map.AreaRect.center;
                    }
                }
            }
        }

        /// <summary>
        /// Runs two independent passes. MapItems target a room by position in the room list, and
        /// MapTypeItems target rooms by their Kind.
        /// </summary>
        private void SpawnMapItems()
        {
            //随机地图
            if (CurrentRouteNode.Value.MapItems != null)
            {
                foreach (var ableToMap in CurrentRouteNode.Value.MapItems)
                {
                    // A MapIndex of -1 turns the entry off.
                    if (ableToMap.MapIndex != -1)
                    {
                        // Reverse counts back from the first Destination room. With the
                        // Destination at index 8 and MapIndex 2, room 6 is used.
                        var index = ableToMap.Reverse ? Maps.GetRoomIndicesOfType(MapCellType.Destination)[0] - ableToMap.MapIndex :ableToMap.MapIndex;
                        var map = Maps.GetRoom(index);
                        var bounds = map.WorldBounds;
                        var min = bounds.min;
                        var max = bounds.max;
                        int count;
                        // Count holds either one fixed amount or an inclusive [min, max] pair. The
                        // int overload of Random.Range excludes its upper bound, hence the +1, so
                        // {2, 4} yields 2, 3 or 4.
                        if (ableToMap.Count.Length == 1)
                        {
                            count = ableToMap.Count[0];
                        }
                        else
                        {
                            count = Random.Range(ableToMap.Count[0], ableToMap.Count[1] + 1);
                        }
                        // Each iteration instantiates the prefab first and only then looks for
                        // space for it.
                        for (int i = 0; i < count; i++)
                        {
                            var prefab = AssetBundleManager.LoadAsset<GameObject>(ableToMap.ItemPrefab);
                            var item = Instantiate(prefab);
                            item.transform.SetParent(map.Tilemap.transform);

                            
                            // Picks a random point inside the room's world bounds and asks
                            // FindPointEmpty for a free 3x3 spot in that room. The result is
                            // nullable.
                            var position = FindPointEmpty(
                                new Vector2(Random.Range(min.x, max.x), Random.Range(min.y, max.y)),
                                new Point2D(3, 3), index);
                            
                            // With no free spot, the new instance is destroyed and the loop moves
                            // on, so Count is an upper bound rather than a guarantee.
                            if (position == null)
                            {
                                Destroy(item);
                                continue;
                            }
                            item.transform.position =position.Value;
                        }
                    }
                }
            }

            // MapTypeItems pick rooms by Kind instead of by index.
            if (CurrentRouteNode.Value.MapTypeItems != null)
            {
                foreach (var ableToMapType in CurrentRouteNode.Value.MapTypeItems)
                {
                    // mapIndex counts only rooms whose Kind matches and starts at -1, so the first
                    // match is 0. With room kinds [Shop, Chest, Shop], Index 1 selects room 2, and
                    // Index -1 applies the entry to every matching room.
                    int mapIndex = -1;
                    for (int i = 0; i < Maps.RoomCount; i++)
                    {
                        var map = Maps.GetRoom(i);
                        if (map.Kind == ableToMapType.MapType)
                        {
                            mapIndex++;
                            if (ableToMapType.Index == -1 || mapIndex == ableToMapType.Index)
                            {
                                // Uses the same fixed-or-inclusive-range rule for Count as the
                                // MapItems pass.
                                int instanceCount;
                                if (ableToMapType.Count.Length == 1)
                                {
                                    instanceCount = ableToMapType.Count[0];
                                }
                                else
                                {
                                    instanceCount = Random.Range(ableToMapType.Count[0], ableToMapType.Count[1] + 1);
                                }

                                //填地图中的坐标
                                if (instanceCount == 1)
                                {
                                    // A single instance uses the configured Position, taken as
                                    // local to the room's Tilemap and converted to world space.
                                    // FindPointEmpty may then move it to the nearest free spot.
                                    var loc = map.Tilemap.transform.localToWorldMatrix.MultiplyPoint3x4(ableToMapType.Position);
                                    var pos = FindPointEmpty(loc, new Point2D(3, 3), i);
                                    // Here the prefab is loaded and instantiated only after a free
                                    // point is found, so a failed search creates nothing.
                                    if ( pos!=null)
                                    {
                                        var prefab = AssetBundleManager.LoadAsset<GameObject>(ableToMapType.ItemPrefab);
                                        var item = Instantiate(prefab);
                                        item.transform.SetParent(map.Tilemap.transform);
                                        item.transform.position = pos.Value;
                                    }
                                }
                                else
                                {
                                    //地图中随机坐标点
                                    var bounds = map.WorldBounds;
                                    var min = bounds.min;
                                    var max = bounds.max;
                                    // With more than one instance, Position is ignored and each
                                    // instance gets its own random point in the room bounds.
                                    // Points with no free spot are dropped.
                                    for (int j = 0; j < instanceCount; j++)
                                    {
                                        var point = new Vector2(Random.Range(min.x, max.x), Random.Range(min.y, max.y));
                                        var position = FindPointEmpty(point, new Point2D(3, 3), i);
                                        if ( position!=null)
                                        {
                                            var prefab = AssetBundleManager.LoadAsset<GameObject>(ableToMapType.ItemPrefab);
                                            var item = Instantiate(prefab);
                                            item.transform.SetParent(map.Tilemap.transform);
                                            item.transform.position = position.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 为每个地图添加地图特有装饰
        /// </summary>
        private void ProcessCells()
        {
            // Any exception from a handler is logged with its stack trace and then rethrown. The
            // remaining rooms are left undecorated, and the caller still sees the failure.
            try
            {
                // Rooms are handled one at a time in index order, and each room gets at most one
                // handler based on its Kind.
                for (int id = 0; id < Maps.RoomCount; id++)
                {
                    var map = Maps.GetRoom(id);
                    switch (map.Kind)
                    {
                        case MapCellType.Start: HandleStartCell(map);
                            break;
                        case MapCellType.Chest: HandleChestCell(map);
                            break;
                        case MapCellType.Destination: HandleDestinationCell(map);
                            break;
                        case MapCellType.Shop:
                            HandleShopCell(map);
                            break;
                        case MapCellType.Gamble:
                            HandleGambleCell(map);
                            break;
                        case MapCellType.Boss:
                            SpawnBoss(map);
                            break;
                        case MapCellType.Upgrade:
                            SpawnUpgradeTable(map);
                            break;
                        case MapCellType.Supply:
                            SpawnRoomReward(map);
                            break;
                        case MapCellType.RepleceAbility:
                            SpawnSumReflectNpc(map);
                            break;
                        case MapCellType.Vault:
                            ScatterRewardDrops(map);
                            break;
                        case MapCellType.SuperMarket:
                            StockShopTables(map);
                            break;
                        // Both horizontal and vertical passages get the same treatment through
                        // AddNeighborCollider.
                        case MapCellType.Hori_Pass:
                            AddNeighborCollider(map);
                            break;
                        case MapCellType.Vert_Pass:
                            AddNeighborCollider(map);
                            break;
                        case MapCellType.Health_Shop:
                            StockAmmoAndFlasks(map);
                            break;
                        case MapCellType.Sacrifices:
                            SpawnSacrificedTable(map);
                            break;
                        case MapCellType.SacrificesNPC:
                            this.SpawnSacrificedNpc(map);
                            break;
                        case MapCellType.Mining:
                            HandleMiningCell(map);
                            break;
                        case MapCellType.OreChoose:
                            HandleOreChooseCell(map);
                            break;
                        case MapCellType.GunChoose:
                            HandleGunChooseCell(map);
                            break;
                        case MapCellType.GunUpgrade:
                            HandleGunUpgradeCell(map);
                            break;
                        case MapCellType.GunOrname:
                            HandleGunOrnameCell(map);
                            break;
                        case MapCellType.GunNpc:
                            HandleGunNpcCell(map);
                            break;
                        case MapCellType.GunCombine:
                            HandleGunCombineCell(map);
                            break;
                        case MapCellType.NormalNpc:
                            SpawnLittleRedHatGirl(map);
                            break;
                        case MapCellType.Coin:
                            DropCurrencyReward(map);
                            break;
                        case MapCellType.HitCoin:
                            DisableRoomTrigger(map);
                            break;
                        case MapCellType.Death:
                            SpawnDeathTable(map);
                            break;
                        case MapCellType.AlchemistNpc:
                            SpawnAlchemistNpc(map);
                            break;
                        case MapCellType.AngleNpc:
                            SpawnAngleNpc(map);
                            break;
                        case MapCellType.DevilNpc:
                            SpawnDevilNpc(map);
                            break;
                        case MapCellType.SumAbilityShop:
                            RunAfterDelay(map);
                            break;
                        case MapCellType.Trap:
                            PlaceRoomTilemap(map);
                            break;
                        case MapCellType.Tarot:
                            // Tarot and Tarot2 share SpawnTarotTables and differ only in the count
                            // passed, 3 here and 2 for Tarot2.
                            SpawnTarotTables(map, 3);
                            break;
                        case MapCellType.Ability:
                            SpawnItemTables(map);
                            break;
                        case MapCellType.CommonChoose:
                            HandleCommonChooseCell(map);
                            break;
                        case MapCellType.HealOrCombineNPC:
                            HandleHealOrCombineCell(map);
                            break;
                        case MapCellType.WantedMan:
                            HandleWantedManCell(map);
                            break;
                        case MapCellType.Ornaments:
                            SpawnOrnamentTables(map);
                            break;
                        case MapCellType.Tarot2:
                            SpawnTarotTables(map, 2);
                            break;
                        case MapCellType.OABandit:
                            SpawnOneArmBandit(map);
                            break;
                        case MapCellType.NewShop:
                            SpawnShops(map);
                            break;
                        case MapCellType.SmuggleTrader:
                            SpawnSmuggleTrader(map);
                            break;
                        case MapCellType.RecycleMan:
                            SpawnRecycleManNpc(map);
                            break;
                        case MapCellType.BlackDoctor:
                            SpawnBlackDoctorNpc(map);
                            break;
                        case MapCellType.GambleManNPC:
                            SpawnGambleManNpc(map);
                            break;
                        case MapCellType.RepleceOrnamentNPC:
                            SpawnReplaceOrnamentNpc(map);
                            break;
                        // Kinds with no case here get no extra decoration.
                        default:

                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e + "->" + e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Finds the Protal among the start room's children, if one exists, and stops it from
        /// moving to the next chapter. The Unity bool check is false when the component is missing.
        /// </summary>
        private void HandleStartCell(Room map)
        {
            //找到传送门
            var protal = map.Tilemap.GetComponentInChildren<Protal>();
            if (protal)
            {
                protal.TransferToNextChapter = false;
            }
        }

        /// <summary>
        /// Requests a chest with a single weapon request at probability 1 and puts it at the room
        /// centre under the Tilemap. The chest is upgraded when the hero has the BetterTreasureBox
        /// status, and the hero may be null before the hero entity exists.
        /// </summary>
        private void HandleChestCell(Room map)
        {
            var mapDef = new MapDef {mapId = new[] {ChapterIndex, RegionIndex}};
            var controller = GameController.Instance.HeroEntity;
            var chestPos = map.WorldBounds.center;

            var itemData = new[] {new ChestItemRequest {ItemKind = Item.ItemKind.Weapon, Probability = 1f}};

            var item = ConfigManager.Instance.GetChestObject(mapDef, itemData, CurrentUnit.IsHidden);
            item.transform.parent = map.Tilemap.transform;
            item.transform.position = chestPos;

            if (controller != null)
            {
                if (controller.Statuses.HasFlag(UnitState2.BetterTreasureBox))
                    item.Upgrade();
            }


            // Index 0, with weight 0.5, leaves the chest as a plain chest, and only indices 1 and
            // 2 change it.
            var random = RandomHelper.WeightedIndex(new float[] {0.5f, 0.2f, 0.3f});
            //一定条件成功触发
            switch (random)
            {
                // Gives the chest a creep spawn id to use when it is opened and hides the room on
                // the map.
                case 1:
                    //20%几率变成陷阱宝箱
                    item.CreepSpawnId = 10081;
                    map.IsMapVisible = false;
                    break;
                case 2:
                    //30%几率变成遭遇战
                    var sharedController = new CreepGroup();
                    sharedController.Turrets = new UnitController[4];

                    //遭遇战创建
                    var spawnLocal = new[]
                    {
                        map.WorldBounds.center + new Vector2(-3f, -3f),
                        map.WorldBounds.center + new Vector2(3f, -3f),
                        map.WorldBounds.center + new Vector2(3f, 3f),
                        map.WorldBounds.center + new Vector2(-3f, 3f)
                    };

                    // Spawns creep 10080 four times at the corners of a square 3 units from the
                    // room centre on each axis. Each unit is tagged with this room's index from
                    // RoomConfigs and then moved under CreepHolder.
                    for (int j = 0; j < 4; j++)
                    {
                        var creepData = ConfigManager.Instance.GetCreepData(10080);
                        var index = Maps.RoomConfigs.IndexOf(map);
                        sharedController.Turrets[j] = UnitSpawnMgr.Instance.SpawnUnit(10080,
                            UnitKind.Creep, creepData.Prefab, spawnLocal[j], index, true);

                        sharedController.Turrets[j].transform.parent = UnitSpawnMgr.Instance.CreepHolder;
                    }

                    // Subscribes the group's handler to the chest's UnlockStarted event, so the
                    // spawned units are activated when the player starts unlocking the chest.
                    item.UnlockStarted += sharedController.ActivateTurretsOnChest;
                    break;
            }
        }

        /// <summary>
        /// A route node with children gets a RouteMarking showing the branches that follow, and a
        /// node with no children gets a portal to the next chapter. Chests are added in either case
        /// when the node has HasShop set.
        /// </summary>
        private void HandleDestinationCell(Room map)
        {
            // Chapter 4, region 4 returns at once, so no marking, portal or chest is placed there.
            if (ChapterIndex == 4 && RegionIndex == 4) return;

            if (CurrentRouteNode.ChildCount > 0)
            {
                var prefab = AssetBundleManager.LoadAsset<GameObject>("map/RouteMarking");
                var routeMaking = Instantiate(prefab);
                routeMaking.transform.parent = map.Tilemap.transform;
                routeMaking.transform.localPosition = Vector2.zero;
                var marking = routeMaking.GetComponent<RouteMarking>();
                marking.Init();

                // Loops from Left while the direction's integer value stays below 4, checking each
                // door of the room.
                for (Direction2 dir = Direction2.Left; (int) dir < 4; dir++)
                {
                    var border = map.GetDoor(dir);
                    // NextRouteMap maps a door's SourceMapId to a child index of the current route
                    // node. Doors found there are marked with that child's value.
                    if (NextRouteMap.TryGetValue(border.SourceMapId, out var backMapIndex))
                    {
                        var backNode = CurrentRouteNode[backMapIndex];
                        marking.SetMark(dir, backNode.Value);
                    }
                }

                if (CurrentRouteNode.Value.HasShop)
                {
                    for (Direction2 dir = Direction2.Left; (int) dir < 4; dir++)
                    {
                        var border = map.GetDoor(dir);
                        // Only doors with no SourceMapId but a valid TargetMapId get a chest,
                        // placed at the marking position for that direction.
                        if (border.SourceMapId == -1 && border.TargetMapId != -1)
                        {
                            GetNormalChapterType(ChapterIndex, RegionIndex);
                            MapDef mapDef = new MapDef
                            {
                                mapId = new[] {ChapterIndex, RegionIndex}
                            };
                            var controller = GameController.Instance.HeroEntity;
                            var chestObj =
                                ConfigManager.Instance.GetChestObject(mapDef, CurrentRouteNode.Value.RoomVariants, false);
                            chestObj.transform.parent = map.Tilemap.transform;
                            // GetMarkPosition gives a world position, so position is set here
                            // rather than localPosition.
                            chestObj.transform.position = marking.GetMarkPosition(dir);
                            if (controller != null && controller.Statuses
                                .HasFlag(UnitState2.BetterTreasureBox))
                            {
                                chestObj.Upgrade();
                            }
                        }
                    }
                }

                // Only the first child's Chapter is checked. When it is a boss route, the
                // destination also gets StockFoxyShop.
                if (CurrentRouteNode[0].Value.Chapter == RouteType.BossRoute)
                {
                    StockFoxyShop(map);
                }
            }
            else
            {
                // The final node has no branches, so a portal placed at the room's local origin
                // sends the player to the next chapter through its bottom direction.
                var prefab = AssetBundleManager.LoadAsset<GameObject>("item/protal");
                var protalObj = Instantiate(prefab);
                var protal = protalObj.GetComponent<Protal>();
                protal.transform.parent = map.Tilemap.transform;
                protal.transform.localPosition = Vector2.zero;
                protal.TransferToNextChapter = true;
                protal.NextChapter = Direction2.Bottom;

                //有宝箱
                if (CurrentRouteNode.Value.HasShop)
                {
                    GetNormalChapterType(ChapterIndex, RegionIndex);

                    MapDef mapDef = new MapDef
                    {
                        mapId = new[] {ChapterIndex, RegionIndex}
                    };
                    var controller = GameController.Instance.HeroEntity;
                    Vector2 chestPos;
                    // The chest goes 4 units from the room origin toward the first connected door,
                    // checked in the order left, bottom, right, and otherwise top. For example,
                    // with only the bottom and right doors connected, it goes to (0, -4).
                    if (map.LeftDoor.TargetMapId != -1)
                    {
                        chestPos = new Vector2(-4f, 0f);
                    }
                    else if (map.BottomDoor.TargetMapId != -1)
                    {
                        chestPos = new Vector2(0f, -4f);
                    }
                    else if (map.RightDoor.TargetMapId != -1)
                    {
                        chestPos = new Vector2(4f, 0f);
                    }
                    else
                    {
                        chestPos = new Vector2(0f, 4f);
                    }
                    var chestObj = ConfigManager.Instance.GetChestObject(mapDef, CurrentRouteNode.Value.RoomVariants, false);
                    chestObj.transform.parent = map.Tilemap.transform;
                    // chestPos is an offset, so it is applied as localPosition under the Tilemap
                    // rather than as a world position.
                    chestObj.transform.localPosition = chestPos;
                    if (controller != null && controller.Statuses
                        .HasFlag(UnitState2.BetterTreasureBox))
                    {
                        chestObj.Upgrade();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the ShopTableControllers already in the room. When there are none, it spawns the
        /// map/shop prefab at the room centre and uses the tables inside it.
        /// </summary>
        private void HandleShopCell(Room map)
        {
            var mapDef = new MapDef {mapId = new[] {ChapterIndex, RegionIndex}};
            var shopTableControllers = map.Tilemap.GetComponentsInChildren<ShopTableController>();
            if (shopTableControllers == null || shopTableControllers.Length == 0)
            {
                var point = map.WorldBounds.center;
                var prefab = AssetBundleManager.LoadAsset<GameObject>("map/shop");
                var shop = Instantiate(prefab);
                shop.transform.parent = map.Tilemap.transform;
                shop.transform.position = point;
                shopTableControllers = shop.GetComponentsInChildren<ShopTableController>();
            }

            // Becomes true once an ammo slot has been placed. After that, case 1 gets weight 0, so
            // a shop holds at most one ammo item.
            var bool_yaoshui = false;
            //每个表格放置物品——随机生成
            foreach (var controller in shopTableControllers)
            {
                int idx;
                if (bool_yaoshui)
                {
                    idx = RandomHelper.WeightedIndex(new float[] {0.4f, 0f, 0.2f, 0.4f});
                }
                else
                {
                    // Before any ammo is placed, case 1 has weight 1, against 0.4, 0.2 and 0.4 for
                    // the chest, ornament and ability cases.
                    idx = RandomHelper.WeightedIndex(new float[] {0.4f, 1f, 0.2f, 0.4f});
                }

                switch (idx)
                {
                    // Rolls a random chest for this chapter and region and places its opened
                    // content on the table.
                    case 0:
                        var chest = ConfigManager.Instance.GetChest(mapDef, null, false);
                        var item = ConfigManager.Instance.OpenChest(Instance2.ChapterIndex, chest, false);
                        controller.PlaceItem(item);
                        break;
                    case 1:
                        //创建弹药
                        var randomLevel = 1;
                        // Ammo is always level 1, count 1 and white quality.
                        controller.PlaceItem(new ChestReward(Item.ItemKind.Ammo, randomLevel, 1, ItemQuality.white, null));
                        bool_yaoshui = true;
                        break;
                    case 2:
                        //创建饰品
                        var ornData = Singleton<OrnamentCollection>.Instance.PickOrnaments(0, 1, 0)[0];
                        // Takes the first ornament from PickOrnaments and sells it at white
                        // quality.
                        controller.PlaceItem(new ChestReward(Item.ItemKind.Ornament, ornData.Id, 1, ItemQuality.white, null));
                        break;
                    case 3:
                        //创建技能
                        var abilityData = Singleton<RandomItemAbilityPool>.Instance.RandomUnlockedAbility();
                        // The ability's own Quality value is cast to ItemQuality, unlike the white
                        // quality used for ammo and ornaments.
                        controller.PlaceItem(new ChestReward(Item.ItemKind.Ability, abilityData.Id, 1,
                            (ItemQuality)abilityData.Quality, null));
                        break;
                }
            }
        }

        private void HandleMiningCell(Room map)
        {
        }

        /// <summary>
        /// Spawns the ore choice prefab at the room centre only when the room has no
        /// ShopTableController yet, and in that case hides the room on the map.
        /// </summary>
        private void HandleOreChooseCell(Room map)
        {
            var controllers = map.Tilemap.GetComponentsInChildren<ShopTableController>();
            if (controllers == null || controllers.Length == 0)
            {
                var local = map.WorldBounds.center;
                var prefab = AssetBundleManager.LoadAsset<GameObject>("map/orechoose");
                var oreObj = Instantiate(prefab);
                oreObj.transform.parent = map.Tilemap.transform;
                oreObj.transform.position = local;
                map.IsMapVisible = false;
            }
        }

        /// <summary>
        /// Follows the same rule as HandleOreChooseCell with the commonchoose prefab: it spawns
        /// only into a room with no ShopTableController and then hides the room on the map.
        /// </summary>
        private void HandleCommonChooseCell(Room map)
        {
            var controllers = map.Tilemap.GetComponentsInChildren<ShopTableController>();
            if (controllers == null || controllers.Length == 0)
            {
                var local = map.WorldBounds.center;
                var prefab = AssetBundleManager.LoadAsset<GameObject>("map/commonchoose");
                var oreObj = Instantiate(prefab);
                oreObj.transform.parent = map.Tilemap.transform;
                oreObj.transform.position = local;
                map.IsMapVisible = false;
            }
        }

        /// <summary>
        /// Always places the heal-or-combine NPC prefab at the room centre, with no check for an
        /// existing one.
        /// </summary>
        private void HandleHealOrCombineCell(Room map)
        {
            var local = map.WorldBounds.center;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("map/HealOrCombineNPC");
            var healTable = Instantiate(prefab);
            healTable.transform.parent = map.Tilemap.transform;
            healTable.transform.position = local;
        }

        /// <summary>
        /// Places the WantedMan NPC at the room centre and gives it one drop id. The id is sampled
        /// from two candidate ids after NpcChoicePool keeps only the unlocked ones.
        /// </summary>
        private void HandleWantedManCell(Room map)
        {
            var local = map.WorldBounds.center;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("map/WantedManNPC");
            var wantedMan = Instantiate(prefab);
            var randomTable = wantedMan.GetComponent<WantedManNPC>();
            var levelIdArr = new int[] {10139, 10120};
            levelIdArr = Singleton<NpcChoicePool>.Instance.FilterUnlocked(levelIdArr);
            // Sample(..., 1)[0] needs at least one candidate to remain after filtering.
            randomTable.DropItemId = RandomHelper.Sample(levelIdArr, 1)[0];
            wantedMan.transform.parent = map.Tilemap.transform;
            wantedMan.transform.position = local;
        }

        /// <summary>
        /// This handler and the gun upgrade, ornament, NPC and combine handlers below each place
        /// one prefab at the room centre under the Tilemap.
        /// </summary>
        private void HandleGunChooseCell(Room map)
        {
            var local = map.WorldBounds.center;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("map/gunchoose2");
            var controller = Instantiate(prefab);
            controller.transform.parent = map.Tilemap.transform;
            controller.transform.position = local;
        }

        private void HandleGunUpgradeCell(Room map)
        {
            var local = map.WorldBounds.center;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("map/gunchooseUpQuality");
            var controller = Instantiate(prefab);
            controller.transform.parent = map.Tilemap.transform;
            controller.transform.position = local;
        }


        private void HandleGunOrnameCell(Room map)
        {
            var local = map.WorldBounds.center;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("map/gunchangeOrname");
            var controller = Instantiate(prefab);
            controller.transform.parent = map.Tilemap.transform;
            controller.transform.position = local;
        }

        private void HandleGunNpcCell(Room map)
        {
            var local = map.WorldBounds.center;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("map/gunchangeNPC");
            var controller = Instantiate(prefab);
            controller.transform.parent = map.Tilemap.transform;
            controller.transform.position = local;
            // The ability is set to "increase_ammo" only when the spawned prefab carries a
            // RepleceAbilityTable.
            var repleceAbilityTable = controller.GetComponent<RepleceAbilityTable>();
            if (repleceAbilityTable)
            {
                repleceAbilityTable._ability = "increase_ammo";
            }
        }

        private void HandleGunCombineCell(Room map)
        {
            var local = map.WorldBounds.center;
            var prefab = AssetBundleManager.LoadAsset<GameObject>("map/guncombine");
            var combineScrip = Instantiate(prefab);
            combineScrip.transform.parent = map.Tilemap.transform;
            combineScrip.transform.position = local;
        }

       
        private string BuildPlaceholderText()
        {
            var stringList = new List<string>();
            stringList.Add("bow_shape_broken_fake_7");
            stringList.Add("bow_shape_broken_fake_aaa_bn");

            return "32403";
        }


        /// <summary>
        /// Fills only the GambleTableControllers already in the room's Tilemap, with one random
        /// chest content each. Unlike the shop, it has no fallback prefab, so a room with no tables
        /// gets nothing.
        /// </summary>
        private void HandleGambleCell(Room map)
        {
            var mapDef = new MapDef {mapId = new[] {ChapterIndex, RegionIndex}};
            var tables = map.Tilemap.GetComponentsInChildren<GambleTableController>();
            foreach (GambleTableController t in tables)
            {
                var chest = ConfigManager.Instance.GetChest(mapDef, null, false);
                var item = ConfigManager.Instance.OpenChest(Instance2.ChapterIndex, chest, false);
                t.PlaceItem(item);
            }
        }
    }
}
