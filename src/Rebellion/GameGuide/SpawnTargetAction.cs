/*
 * Creates a guide object of the configured TargetType and registers it with GameGuide.AddTarget,
 * so later steps can find it by name through GetTarget. Positions are offsets from the chosen
 * room's tilemap origin. Most variants complete immediately. The Map variant loads a guide map
 * asynchronously, registers the last room's portal under Name, enters the first room and completes
 * from the load callback. It also subscribes to the creep-cleared event, whose handler lays out
 * two mutually exclusive reward pickups once; Cleanup removes that subscription.
 */
using System.Globalization;
using Rebellion.Item;
using Rebellion.DropItem;
using UnityEngine;
using KVLib;
using Rebellion.AssetBundles;
using Rebellion;

namespace Rebellion.GameGuide
{
    public class SpawnTargetAction : GuideOperator
    {
        string mName;
        string mTargetType;
        string mFileName;
        int mTargetId;
        int mMapIndex;
        Vector2 mPosition;
        /// <summary>
        /// Name is required. Every other key is optional and falls back to null, 0 or a zero
        /// vector; a zero vector places the object at the room origin.
        /// </summary>
        public SpawnTargetAction(KeyValue keyValue) : base(keyValue)
        {
            KeyValue kv = keyValue["Name"];
            mName = kv.Value;

            kv = keyValue["TargetType"];
            if (kv != null)
                mTargetType = kv.Value;

            kv = keyValue["FileName"];
            if (kv != null)
                mFileName = kv.Value;

            kv = keyValue["TargetId"];
            if (kv != null)
                mTargetId = kv.GetInt();

            kv = keyValue["MapIndex"];
            if (kv != null)
                mMapIndex = kv.GetInt();

            kv = keyValue["Position"];
            if (kv != null)
            {
                string[] pos = kv.Value.Split(',');
                mPosition = new Vector2(float.Parse(pos[0], CultureInfo.InvariantCulture), float.Parse(pos[1], CultureInfo.InvariantCulture));
            }

        }

        public override void Execute()
        {
            GenerateObject(mTargetType);
        }

        void GenerateObject(string target)
        {
            // An unknown or missing type matches no case, so nothing is spawned.
            switch (target)
            {
                case "Prefab":
                    GeneratePrefab();
                    break;
                case "Chest":
                    GenerateChest();
                    break;
                case "Creep":
                    GenerateCreap();
                    break;
                case "Basement":
                    GenerateBasement();
                    break;
                case "Hero":
                    GenerateHero();
                    break;
                case "Map":
                    GenerateMap();
                    break;

            }
        }

        void GenerateMap()
        {
            MapSystem mapSystem = MapSystem.Instance2;
            mapSystem.LoadGuideMap(mFileName).OnFinished(isFinish =>
            {
                // The portal comes from the last room, index RoomCount - 1: with 5 rooms, that is
                // room 4.
                Room lastRoom = mapSystem.Maps.RoomConfigs[mapSystem.Maps.RoomCount - 1];
                Protal protal = lastRoom.Tilemap.GetComponentInChildren<Protal>();
                GameGuide.Instance.AddTarget(mName, GuideTargetType.Protal, protal.gameObject);

                mapSystem.EnterMap(0);
                // The handler stays attached until Cleanup removes it, so it runs on every creep
                // clear until then.
                UnitSpawnMgr.Instance.CreepsCleared += OnHoldBossReward;
                // Complete runs only when the load reports true; a false result leaves the step
                // pending.
                if (isFinish)
                    Complete();
            });
        }

        public override void Cleanup()
        {
            UnitSpawnMgr.Instance.CreepsCleared -= OnHoldBossReward;
        }

        void OnHoldBossReward()
        {
            // The flag is set before spawning, so later clears skip the reward while the flag
            // stays set.
            if (MapSystem.Instance2.hasLayAwardChest == false)
            {
                var map = MapSystem.Instance2.Maps.CurrentRoom;
                MapSystem.Instance2.hasLayAwardChest = true;
                
                Debug.Log("awardchest! real");
                var marks = map.Tilemap.GetComponentsInChildren<MapItemMark>();
                // Only supply-point marks are kept. The first mark gets the life pickup and the
                // second gets the ornament.
                marks = System.Array.FindAll(marks, (MapItemMark m) => m.Type == MapItemMark.MarkType.SupplyPoint);
                if (marks.Length > 0)
                {
                    // Point.center is in the mark's local space, so the transform's local-to-world
                    // matrix converts it to a world position.
                    var lifePosition = marks[0].transform.localToWorldMatrix.MultiplyPoint3x4(marks[0].Point.center);
                    var ornamentPosition = marks[1].transform.localToWorldMatrix.MultiplyPoint3x4(marks[1].Point.center);
                    ShiningItemPickupCmp lifePickup = null;
                    ShiningItemPickupCmp ornamentPickup = null;
                    var lifeData = new ItemData
                    {
                        Id = 0,
                        Name = "Life",
                        Type = 11,
                        Texture = "item/血量上限"
                    };
                    lifePickup = MapSystem.Instance2.DropItemManager.SpawnShiningPickup(lifePosition, new Rebellion.Item.ItemBase(lifeData, 1, ItemQuality.white), true);
                    lifePickup.Show(9053);
                    var itemOrnament = ConfigManager.Instance.GetOrnamentData(47);
                    ornamentPickup = MapSystem.Instance2.DropItemManager.SpawnShiningPickup(ornamentPosition, new Rebellion.Item.ItemBase(itemOrnament, 1, (ItemQuality)itemOrnament.Quality), true);
                    // The ornament starts hidden and appears half a second after the life pickup.
                    ornamentPickup.gameObject.SetActive(false);
                    MapSystem.Instance2.StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(0.5f, () =>
                    {
                        // The lambda shares the captured local with the pick callback. If the life
                        // pickup was taken within that half second, the variable is already null
                        // and the show is skipped.
                        if (ornamentPickup)
                        {
                            ornamentPickup.Show(9054);
                        }
                    }));
                    // Picking either pickup makes the other one disappear, and then both captured
                    // locals are cleared.
                    System.Action<Unit2, DropItemCmp> pickupItemCallBack = (s, n) =>
                    {
                        if (n.gameObject == lifePickup.gameObject)
                            ornamentPickup.Disappear();
                        else
                            lifePickup.Disappear();

                        lifePickup = null;
                        ornamentPickup = null;
                    };
                    lifePickup.Picked += pickupItemCallBack;
                    ornamentPickup.Picked += pickupItemCallBack;
                }

            }
        }

        void GenerateHero()
        {
            MapSystem mapSystem = MapSystem.Instance2;
            Vector2 position = (Vector2)mapSystem.Maps.GetRoom(mMapIndex).Tilemap.transform.position + mPosition;
            var hero = UnitSpawnMgr.Instance.SpawnHero(10000, position, true);
            // The spawned hero is set Undead before being registered as the Hero target and
            // entering room 0.
            hero.SetState(UnitState2.Undead);
            GameGuide.Instance.AddTarget(mName, GuideTargetType.Hero, hero.gameObject);

            mapSystem.EnterMap(0);
            Complete();
        }

        void GenerateCreap()
        {
            Vector2 position = (Vector2)MapSystem.Instance2.Maps.GetRoom(mMapIndex).Tilemap.transform.position + mPosition;
            var creep = UnitSpawnMgr.Instance.SpawnCreep(mTargetId, position, mMapIndex, UnitKind.Creep, true);
            Debug.Log(creep);
            // Damage immunity is removed, and the AI is enabled when an AiBrain exists, so the
            // creep takes damage and its AI runs.
            creep.Data.RemoveStatus(UnitState2.DamageImmue);
            Debug.Log(creep.Data);
            AiBrain ai = creep.GetComponent<AiBrain>();
            if (ai)
                ai.enabled = true;
                
            GameGuide.Instance.AddTarget(mName, GuideTargetType.Creep, creep.gameObject);
            Complete();
        }

        void GenerateChest()
        {
            var curMap = MapSystem.Instance2.Maps.GetRoom(mMapIndex);
            Vector2 position = (Vector2)curMap.Tilemap.transform.position + mPosition;
            // Builds a guide-type chest that requests one weapon item.
            var chestController = ConfigManager.Instance.GetChestObject(new ChestResult(ChestType.guide, 1, new ChestItemRequest[] { new ChestItemRequest { ItemKind = Rebellion.Item.ItemKind.Weapon, Amount = 1f } }));
            // The chest is parented to the room tilemap first and then given its world position,
            // so it sits at the offset and moves with the tilemap.
            chestController.transform.parent = curMap.Tilemap.transform;
            chestController.transform.position = position;
            GameGuide.Instance.AddTarget(mName, GuideTargetType.Chest, chestController.gameObject);
            Complete();
        }

        void GeneratePrefab()
        {
            // A TrashMan recycle bin for this file name is created on first use from the asset
            // bundle prefab; later spawns reuse that bin.
            if (TrashMan.recycleBinForGameObjectName(mFileName) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(AssetBundleManager.LoadAsset<GameObject>(mFileName), mFileName));
            }
            GameObject go = TrashMan.spawn(mFileName);
            Vector2 position = (Vector2)MapSystem.Instance2.Maps.GetRoom(mMapIndex).Tilemap.transform.position + mPosition;
            // Parented to the map root so it stays with the other map objects.
            go.transform.parent = MapSystem.Instance2.MapParent.transform;
            go.transform.position = position;
            GameGuide.Instance.AddTarget(mName, GuideTargetType.Prefab, go);
            Complete();
        }

        void GenerateBasement()
        {
            GameController.Instance.LoadBasement();
            // Expects LoadBasement to have created an object named "protal"; GameObject.Find
            // returns null otherwise.
            Protal protal = GameObject.Find("protal").GetComponent<Protal>();
            // Clearing TeleportEvent drops its handlers, so the earlier teleport handlers no
            // longer run.
            protal.TeleportEvent = null;
            // Registered under the fixed name "basementprotal", not under Name.
            GameGuide.Instance.AddTarget("basementprotal", GuideTargetType.Protal, protal.gameObject);

            BasementController.Instance.DisableAllInteractables();
            Complete();
        }
    }
}
