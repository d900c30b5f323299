/*
 * Loads the game's configuration tables once and serves them through lookup methods. Awake keeps a
 * single persistent instance and runs Load either at once or when the "UPDATE_FINISH" message
 * arrives. Load reads JSON through LoadJsonData, which prefers a downloaded file over the built-in
 * Resources asset, and KV text through KVParser. It fills the dictionaries and probability tables,
 * sets IsLoaded and sends "LOAD_CONFIG_FINISH". Apart from GetAbilities, which loads lazily, the
 * getters only read what Load stored, so callers should wait for IsLoaded or that message. The
 * chest methods pass the loaded chest configs to ChestGenerator, load chest prefabs and fill a
 * rolled reward from item pools.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rebellion.AssetBundles;
using Rebellion;
using KVLib;
using LitJson;
using UnityEngine;
using Rebellion.Item;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// 通用配置管理器，用于加载和管理游戏中的各种配置数据。
    /// 单例模式，确保全局唯一实例。
    /// </summary>
    public class ConfigManager : MonoBehaviour
    {
        /// <summary>
        /// What an honor tier (rongyao) awards; RongYaoItemConfig.AwardType holds it as an int.
        /// </summary>
        public enum RongYaoAwardType
        {
            /// <summary>
            /// Members take the implicit values 0 to 10 in declaration order. Inserting or
            /// reordering members changes how stored AwardType ints are read.
            /// </summary>
            Gold,
            Diamond,
            FreeHero,
            GetHero,
            RandHero,
            OpenSystem,
            OpenHero,
            DoubleBoxCoin,
            DailyChallengeTicket,
            Hero,
            HeroItem,
        }

        /// <summary>
        /// 普通箱子配置包装器。
        /// </summary>
        private ChestGenerator _NormalChestWrapper;
        /// <summary>
        /// 普通箱子配置包装器，公共属性访问器。
        /// </summary>
        public ChestGenerator NormalChest
        {
            // Null when the "chest" config fails ChestGenerator.IsConfigComplete, and also before
            // Load has run.
            get { return _NormalChestWrapper; }
        }
        /// <summary>
        /// 优质箱子配置包装器。
        /// </summary>
        private ChestGenerator _BetterChestWrapper;
        /// <summary>
        /// 优质箱子配置包装器，公共属性访问器。
        /// </summary>
        public ChestGenerator BetterChest
        {
            // Null when the "betterchest" config fails ChestGenerator.IsConfigComplete, and also
            // before Load has run.
            get { return _BetterChestWrapper; }
        }
        /// <summary>
        /// 随机技能文件名。
        /// </summary>
        public const string ItemRandomAbilityFile = "Item/rand_abilities";
        /// <summary>
        /// 塔罗牌技能文件名。
        /// </summary>
        public const string TarotAbilityFile = "Tarot/tarot_abilities";

        /// <summary>
        /// 随机技能ID列表。
        /// </summary>
        private List<string> _RandomAbilityIds;
        /// <summary>
        /// 升级配置的 JSON 数据对象。
        /// </summary>
        private JsonData _UpgradeConfigJsonData;

        /// <summary>
        /// 重击攻击时间间隔等级数据数组。
        /// </summary>
        private HeavyHitData[] _heavyHitDatas;

        /// <summary>
        /// 融耀物品配置数组。
        /// </summary>
        private RongYaoItemConfig[] _rongYaoItemConfigs;
        /// <summary>
        /// 默认武器数据。
        /// </summary>
        private WeaponData _DefaultWeaponData;

        /// <summary>
        /// 获取升级配置的 JSON 数据对象。
        /// </summary>
        public JsonData UpgradeData
        {
            get
            {
                return _UpgradeConfigJsonData;
            }
        }

        /// <summary>
        /// The table getters from here on return objects created by field initializers, so they are
        /// never null. They stay empty until Load calls their Load, SetEntries or SetChapters
        /// method.
        /// </summary>
        public SoulTable Souls
        {
            get { return _SoulObtainInGameProb; }
        }

        public CoinTable Coins
        {
            get { return _CoinObtainInGameProb; }
        }

        public AmmoTable Ammo
        {
            get { return _AmmoObtainInGameProb; }
        }

        public WeightedCountPicker SoulPieces
        {
            get { return _SoulPieceProb; }
        }

        public MapSelectConfig MapSelect
        {
            get { return _MapSelectItemProb; }
        }

        public LifeFlaskTable LifeFlaskDrops
        {
            get { return _MapSelectLifeFlaskProb; }
        }

        public ItemPriceTable ItemPrices
        {
            get { return _ShopItemPriceProb; }
        }

        public ChapterSlotTable WeaponSlots
        {
            get { return _WeaponSlotCountProb; }
        }

        public ChapterSlotTable BetterWeaponSlots
        {
            get { return _BetterWeaponSlotCountProb; }
        }

        /// <summary>
        /// 默认武器数据。
        /// </summary>
        public WeaponData DefaultWeapon
        {
            // Holds the entry whose id is GameConfig.ConfigInt10. Load removes that id from the
            // player weapon dictionary, so only GetWeaponData(int) still finds it.
            get { return _DefaultWeaponData; }
        }

        /// <summary>
        /// 武器和生成物的ID-数据字典。
        /// </summary>
        private Dictionary<int, WeaponData> _Npc2WeaponDict = new Dictionary<int, WeaponData>();

        /// <summary>
        /// 生成物武器数据字典，键值为 ID。
        /// </summary>
        private Dictionary<int, WeaponData> _Creep2WeaponDict = new Dictionary<int, WeaponData>();
        /// <summary>
        /// 子弹数据配置的存储字典，键值为 ID。
        /// </summary>
        private Dictionary<int, BulletData> _BulletDict = new Dictionary<int, BulletData>();
        /// <summary>
        /// 生物/宠物数据配置的存储字典，键值为 ID。
        /// </summary>
        private Dictionary<int, CreepData> _CreepDict = new Dictionary<int, CreepData>();
        /// <summary>
        /// Pet and hero records are keyed by their Id. A later record with the same Id replaces an
        /// earlier one.
        /// </summary>
        private Dictionary<int, PetData> _EatPetDict = new Dictionary<int, PetData>();
        private Dictionary<int, HeroData> _HeroDict = new Dictionary<int, HeroData>();


        /// <summary>
        /// Cache of parsed ability files, keyed by the file name passed to GetAbilities. Each inner
        /// dictionary maps a top-level KV key to its node.
        /// </summary>
        private Dictionary<string, Dictionary<string, KeyValue>> _AblityDict = new Dictionary<string, Dictionary<string, KeyValue>>();
        /// <summary>
        /// Maps each random item ability's "Id" to its KV node. Only ids above zero are stored, and
        /// for duplicate ids the first one in file order wins.
        /// </summary>
        private Dictionary<int, KeyValue> _intAblityDict = new Dictionary<int, KeyValue>();
        /// <summary>
        /// Maps an "AbilityType" value to the ids of all abilities that carry it, in file order.
        /// </summary>
        private Dictionary<string, List<int>> _abilityTypeDict = new Dictionary<string, List<int>>();
        /// <summary>
        /// Maps each number listed in an ability's "ExcludeWeapons" to the set of ability ids that
        /// list it. InitExcludeWeapons fills it.
        /// </summary>
        private Dictionary<int, HashSet<int>> _BannedDict = new Dictionary<int, HashSet<int>>();

        /// <summary>
        /// Passive id to unlock condition. Normal-mode entries take ids from 0 and hard-mode
        /// entries continue the same count.
        /// </summary>
        private Dictionary<int, SlotBinding> _PassiveUnlockCondtionDict = new Dictionary<int, SlotBinding>();
        /// <summary>
        /// Top-level nodes of the "danmakus" KV file, keyed by their KV key.
        /// </summary>
        private Dictionary<string, KeyValue> _DanmakuInfos = new Dictionary<string, KeyValue>();


        /// <summary>
        /// 武器蓝图在生成物身上的配置数据，键为 CreepId。
        /// </summary>
        private Dictionary<int, WeaponBlueprintData> _CreepDropWeaponBlueprintDict = new Dictionary<int, WeaponBlueprintData>();
        /// <summary>
        /// Each table is built here rather than in Load, so the public properties are usable,
        /// though empty, before loading finishes.
        /// </summary>
        private SoulTable _SoulObtainInGameProb = new SoulTable();
        private CoinTable _CoinObtainInGameProb = new CoinTable();
        private AmmoTable _AmmoObtainInGameProb = new AmmoTable();
        private WeightedCountPicker _SoulPieceProb = new WeightedCountPicker();
        private MapSelectConfig _MapSelectItemProb = new MapSelectConfig();
        private LifeFlaskTable _MapSelectLifeFlaskProb = new LifeFlaskTable();
        private ItemPriceTable _ShopItemPriceProb = new ItemPriceTable();
        private ChapterSlotTable _WeaponSlotCountProb = new ChapterSlotTable();
        private ChapterSlotTable _BetterWeaponSlotCountProb = new ChapterSlotTable();


        /// <summary>
        /// 地图数据配置的存储字典，键值为 ID。
        /// </summary>
        private Dictionary<int, BlueprintInMapData> _BlueprintDataDict = new Dictionary<int, BlueprintInMapData>();
        /// <summary>
        /// The dictionaries from here to the ornament table are keyed by record Id, and a later
        /// duplicate replaces an earlier one.
        /// </summary>
        private Dictionary<int, LifeFlaskData> _LifeFlaskDataDict = new Dictionary<int, LifeFlaskData>();
        private Dictionary<int, AmmoData> _AmmoDataDict = new Dictionary<int, AmmoData>();
        private Dictionary<int, CoinData> _CoinDataDict = new Dictionary<int, CoinData>();
        private Dictionary<int, OrnamentData> _OrnamentDataDict = new Dictionary<int, OrnamentData>();
        /// <summary>
        /// 关卡地图路线数据字典。键值：关卡ID。
        /// </summary>
        private Dictionary<int, List<MapDefinition>> _RouteDataDict = new Dictionary<int, List<MapDefinition>>();
        /// <summary>
        /// Daily challenge elements keyed by Id. The list below holds exclusion pairs, each with
        /// exactly two different ids.
        /// </summary>
        private Dictionary<int, DailyChallengeElementStruct> _DailyChallengeElements = new Dictionary<int, DailyChallengeElementStruct>();
        private List<List<int>> _DailyChallengeElementRepels = new List<List<int>>();

        /// <summary>
        /// Honor configs keyed by Id for GetRongYaoConfig. The array field keeps the file order for
        /// GetAllRongYaoConfig.
        /// </summary>
        private Dictionary<int, RongYaoItemConfig> _rongYaoItemConfig = new Dictionary<int, RongYaoItemConfig>();
        /// <summary>
        /// 配置管理器的单例实例。
        /// </summary>
        public static ConfigManager _instance;

        /// <summary>
        /// 配置管理器的单例访问属性，如果实例不存在，则创建新的配置管理器对象。
        /// </summary>
        public static ConfigManager Instance
        {
            get
            {
                // Unity's bool conversion also treats a destroyed instance as missing, so a
                // destroyed manager is looked up or created again.
                if (!_instance)
                {
                    // 在场景中查找现有的 ConfigManager 实例
                    _instance = FindObjectOfType(typeof(ConfigManager)) as ConfigManager;

                    // 如果场景中没有 ConfigManager，则创建新的实例
                    if (!_instance)
                    {
                        GameObject obj = new GameObject("ConfigManager");
                        // AddComponent runs Awake at once. Awake sees _instance still null, claims
                        // itself and starts or schedules Load before this assignment repeats the
                        // same reference.
                        _instance = obj.AddComponent<ConfigManager>();
                    }

                    // Keeps the manager and its loaded data alive across scene loads. Awake calls
                    // this too, and calling it again does no harm.
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        /// <summary>
        /// 私有标志，表示加载是否已完成。
        /// </summary>
        private bool _Loaded;
        /// <summary>
        /// 公共只读属性，表示加载是否已完成。
        /// </summary>
        public bool IsLoaded
        {
            get { return _Loaded; }
        }
        /// <summary>
        /// 加载状态标志，防止重复开始加载过程。
        /// </summary>
        private bool _IsLoading;

        /// <summary>
        /// Unity生命周期方法，在脚本实例被载入时调用。
        /// 如果实例尚未赋值，则将当前对象赋值为配置管理器。
        /// 如果已有配置管理器且不是当前实例，则销毁当前GameObject。
        /// 资源更新已完成时立即加载配置，否则等待更新完成消息。
        /// </summary>
        void Awake()
        {
            // The first manager to wake claims the singleton. Any later copy destroys its
            // GameObject and returns before it can register for, or run, a second load.
            if(_instance == null)
            {
                _instance = this;
            }
            else if(_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            DontDestroyOnLoad(_instance.gameObject);
            ResourceManager resourceManager = ModuleLocator.Get<ResourceManager>();
            // When the resource update has already finished, config loads during Awake. Otherwise
            // Load waits for the "UPDATE_FINISH" message, so files downloaded by the update are
            // visible to LoadJsonData.
            if(resourceManager != null && resourceManager.IsFinished)
            {
                Load();
            }
            else
            {
                Debug.Log("wait Load");
                EventBus.RegisterMsg("UPDATE_FINISH", new LoadCallback(Load));
            }
        }

        
        /// <summary>
        /// 公共方法，用于加载所有配置数据。
        /// 加载一次配置数据，若已加载或正在加载则直接返回。
        /// </summary>
        public void Load()
        {
            Debug.Log("Load()");
            // Asks EventBus to drop the "UPDATE_FINISH" callback that Awake may have registered.
            // This happens whether Load was called directly or by that message.
            EventBus.RemoveListener("UPDATE_FINISH", new LoadCallback(Load));

            // The two flags make Load run once. If a step below throws, _IsLoading stays true and
            // _Loaded stays false, so every later call returns here.
            if (_Loaded || _IsLoading)
            {
                return;
            }
            _IsLoading = true;
            Debug.Log("Load() 2");

            // LitJson serializes and deserializes double but not float. These hooks write floats
            // as doubles and convert parsed doubles into float fields, and they must be registered
            // before the first LoadJsonData call.
            JsonMapper.RegisterExporter((float a, JsonWriter w) => { w.Write(Convert.ToDouble(a)); });
            JsonMapper.RegisterImporter<double, float>(input => { return Convert.ToSingle(input); });


            // Guns are tagged WeaponType 0 and swords 1 before they share one dictionary. Swords
            // load second, so a sword with a gun's Id replaces that gun.
            GunData[] gunConfigs = LoadJsonData<GunData[]>("guns");
            foreach (GunData data in gunConfigs)
            {
                data.WeaponType = 0;
                _Npc2WeaponDict[data.Id] = data;
            }

            SwordData[] swordConfigs = LoadJsonData<SwordData[]>("swords");
            foreach (SwordData data in swordConfigs)
            {
                data.WeaponType = 1;
                _Npc2WeaponDict[data.Id] = data;
            }

            // The default weapon must exist in guns or swords; if it is missing, the indexer
            // throws and loading stops. Removing it keeps it out of GetWeaponData(),
            // GetWeaponItemData and AllWeaponDatas.
            _DefaultWeaponData = _Npc2WeaponDict[GameConfig.ConfigInt10];
            _Npc2WeaponDict.Remove(GameConfig.ConfigInt10);

            // Weapons used by creeps load into a separate dictionary, so their Ids may repeat
            // player weapon Ids without clashing.
            gunConfigs = LoadJsonData<GunData[]>("creep_guns");
            foreach (GunData data in gunConfigs)
            {
                data.WeaponType = 0;
                _Creep2WeaponDict[data.Id] = data;
            }

            swordConfigs = LoadJsonData<SwordData[]>("creep_swords");
            foreach (SwordData data in swordConfigs)
            {
                data.WeaponType = 1;
                _Creep2WeaponDict[data.Id] = data;
            }

            // Bullet and creep records are keyed by Id, and a later duplicate overwrites an
            // earlier one.
            BulletData[] bulletConfigs = LoadJsonData<BulletData[]>("bullets");
            foreach (BulletData data in bulletConfigs)
            {
                _BulletDict[data.Id] = data;
            }

            CreepData[] creepConfigs = LoadJsonData<CreepData[]>("creeps");
            foreach (CreepData data in creepConfigs)
            {
                _CreepDict[data.Id] = data;
            }
            PetData[] petConfigs = LoadJsonData<PetData[]>("pets");
            foreach (PetData data in petConfigs)
            {
                _EatPetDict[data.Id] = data;
            }

            HeroData[] heroConfigs = LoadJsonData<HeroData[]>("heroes");
            foreach (HeroData data in heroConfigs)
            {
                _HeroDict[data.Id] = data;
            }

            /*加载重击次数数据*/
            _heavyHitDatas = LoadJsonData<HeavyHitData[]>("heavy_hit");

            /*加载物品技能*/
            var abilitys = GetAbilities(ItemRandomAbilityFile);
            // Stores the KV keys of the ability file, which are ability names, in the order the
            // dictionary yields them. GetRandomItemAbilitiesKeys returns this list.
            _RandomAbilityIds = abilitys.Keys.ToList();
            // The ban table is built from the same parsed file before the loop below indexes
            // abilities by type and id.
            InitExcludeWeapons(abilitys);

            foreach (var ability in abilitys)
            {
                int abilityId = ability.Value["Id"].GetInt();

                KeyValue abilityType = ability.Value["AbilityType"];
                // Abilities without an "AbilityType" child are still indexed by id below; they are
                // only left out of the type lists.
                if (abilityType != null)
                {
                    if (!_abilityTypeDict.TryGetValue(abilityType.Value, out var ablityIdList))
                    {
                        ablityIdList = new List<int>();
                        _abilityTypeDict.Add(abilityType.Value, ablityIdList);
                    }

                    ablityIdList.Add(abilityId);
                }

                // Ids of zero or below are not indexed, so GetRandomItemAbilityById logs an error
                // for them.
                if (abilityId > 0 && !_intAblityDict.ContainsKey(abilityId))
                {
                    _intAblityDict.Add(abilityId, ability.Value);
                }
            }

            // The upgrade file is read from Resources directly rather than through LoadJsonData,
            // so a downloaded copy of it is never used.
            TextAsset txtAsset = Resources.Load<TextAsset>("upgrade");
            _UpgradeConfigJsonData = JsonMapper.ToObject(txtAsset.text);
            Resources.UnloadAsset(txtAsset);

            // 填充被动遗物的解锁条件
            Debug.Log("normal_mode_unlock_passive");
            // One counter runs through both lists. For example, 3 normal entries and 2 hard
            // entries get ids 0, 1, 2 (Normal) and 3, 4 (Hard). Reordering these loops changes
            // every passive id.
            int passiveId = 0;
            foreach (JsonData jsonData in _UpgradeConfigJsonData["normal_mode_unlock_passive"])
            {
                SlotBinding condition = new SlotBinding(passiveId, GameMode.Normal, (int)jsonData["upper"], (int)jsonData["lower"]);
                _PassiveUnlockCondtionDict[passiveId] = condition;
                passiveId++;
            }
            Debug.Log("hard_mode_unlock_passive");
            foreach (JsonData jsonData in _UpgradeConfigJsonData["hard_mode_unlock_passive"])
            {
                SlotBinding condition = new SlotBinding(passiveId, GameMode.Hard, (int)jsonData["upper"], (int)jsonData["lower"]);
                _PassiveUnlockCondtionDict[passiveId] = condition;
                passiveId++;
            }
            Debug.Log("chest");

            /*加载箱子、灵魂实体、金币、弹药、武器栏概率等数据*/

            ChestStruct chestStruct = LoadJsonData<ChestStruct>("chest");
            // An incomplete config leaves the chest wrapper null. GetChest and OpenChest then pass
            // null to ChestGenerator.
            if (ChestGenerator.IsConfigComplete(chestStruct))
            {
                _NormalChestWrapper = new ChestGenerator();
                _NormalChestWrapper.Config = chestStruct;
            }

            chestStruct = LoadJsonData<ChestStruct>("betterchest");
            if (ChestGenerator.IsConfigComplete(chestStruct))
            {
                _BetterChestWrapper = new ChestGenerator();
                _BetterChestWrapper.Config = chestStruct;
            }
            Debug.Log("soul");
            // Each probability table takes its raw struct array and does its own indexing inside
            // its Load, SetEntries or SetChapters call.
            SoulObtainInGameStruct[] soulObtainStructs = LoadJsonData<SoulObtainInGameStruct[]>("soul");
            _SoulObtainInGameProb.Load(soulObtainStructs);
            Debug.Log("coin_abundance");
            CoinObtainInGameStruct[] coinDropStructs = LoadJsonData<CoinObtainInGameStruct[]>("coin_abundance");
            _CoinObtainInGameProb.Load(coinDropStructs);
            AmmoObtainInGameStruct[] ammoObtainStructs = LoadJsonData<AmmoObtainInGameStruct[]>("map_drop_ammo");
            _AmmoObtainInGameProb.Load(ammoObtainStructs);
            Debug.Log("soulpiece");
            SoulPiece_Count_Prob[] soulPieceStructs = LoadJsonData<SoulPiece_Count_Prob[]>("soulpiece");
            _SoulPieceProb.SetEntries(soulPieceStructs);

            Debug.Log("mapselectitem");
            // The map selection config needs all six arrays at once, so they are read first and
            // then handed to a single Load call.
            MapSelectItemPairStruct[] mapSelectItemPairStruct = LoadJsonData<MapSelectItemPairStruct[]>("map_select_item");
            MapSelectWeaponProbStruct[] mapSelectWeaponProbStruct = LoadJsonData<MapSelectWeaponProbStruct[]>("map_select_weapon_prob");
            int[] mapSelectOrnamentStruct = LoadJsonData<int[]>("map_select_ornament");
            Id_Chance[] mapSelectLifeFlaskProbStruct = LoadJsonData<Id_Chance[]>("map_select_lifeflask_prob");
            Id_Chance[] mapSelectCoinProbStruct = LoadJsonData<Id_Chance[]>("map_select_coin_prob");
            Id_Chance[] mapSelectAmmoProbStruct = LoadJsonData<Id_Chance[]>("map_select_ammo_prob");
            _MapSelectItemProb.Load(mapSelectItemPairStruct, mapSelectWeaponProbStruct, mapSelectOrnamentStruct, mapSelectLifeFlaskProbStruct, mapSelectCoinProbStruct, mapSelectAmmoProbStruct);

            /*地图生成血瓶掉落、物品价格、商店武器栏概率等数据*/

            Debug.Log("lifeflaskdropinmap");
            LifeFlaskDropInMapStruct[] lifeFlaskDropStructs = LoadJsonData<LifeFlaskDropInMapStruct[]>("lifeflask_drop_in_map");
            _MapSelectLifeFlaskProb.Load(lifeFlaskDropStructs);

            Debug.Log("itemprice");
            ItemPriceStruct[] itemPriceStructs = LoadJsonData<ItemPriceStruct[]>("itemprice");
            _ShopItemPriceProb.Load(itemPriceStructs);

            Debug.Log("weaponslot");
            // Normal and better chests read separate slot-count files into separate tables with
            // the same layout.
            Chapter_SlotCount_Probability[] chapterSlotCountStructs = LoadJsonData<Chapter_SlotCount_Probability[]>("weaponslot");
            _WeaponSlotCountProb.SetChapters(chapterSlotCountStructs);
            Debug.Log("betterweaponslot");
            Chapter_SlotCount_Probability[] betterChapterSlotCountStructs = LoadJsonData<Chapter_SlotCount_Probability[]>("betterweaponslot");
            _BetterWeaponSlotCountProb.SetChapters(betterChapterSlotCountStructs);

            Debug.Log("danmakus");
            TextAsset danmakuTxt = Resources.Load<TextAsset>("danmakus");
            // Dictionary.Add throws on a repeated top-level danmaku key, which stops Load before
            // IsLoaded is set.
            KeyValue danmakusKeyValue = KVParser.KV1.Parse(danmakuTxt.text);
            foreach (KeyValue child in danmakusKeyValue.Children)
            {
                _DanmakuInfos.Add(child.Key, child);
            }

            Debug.Log("map_drop_blueprint");
            BlueprintInMapData[] blueprintMapDrops = LoadJsonData<BlueprintInMapData[]>("map_drop_blueprint");
            foreach (BlueprintInMapData data in blueprintMapDrops)
            {
                // Every map blueprint record gets the same spine asset path, which replaces any
                // value from the JSON.
                data.Spine = "item/tu_SkeletonData";
                _BlueprintDataDict[data.Id] = data;
            }

            Debug.Log("creep_drop_blueprint");
            WeaponBlueprintData[] weaponCreepDrops = LoadJsonData<WeaponBlueprintData[]>("creep_drop_blueprint");
            foreach (WeaponBlueprintData data in weaponCreepDrops)
            {
                data.Spine = "item/tu_SkeletonData";
                // Creep-drop blueprints are keyed by CreepId, not by the blueprint Id, so each
                // creep keeps only its last listed blueprint.
                _CreepDropWeaponBlueprintDict[data.CreepId] = data;
            }

            Debug.Log("lifeflask");
            LifeFlaskData[] lifeFlasks = LoadJsonData<LifeFlaskData[]>("lifeflask");
            foreach (LifeFlaskData data in lifeFlasks)
            {
                _LifeFlaskDataDict[data.Id] = data;
            }
            Debug.Log("ammo");
            AmmoData[] ammos = LoadJsonData<AmmoData[]>("ammo");
            foreach (AmmoData data in ammos)
            {
                _AmmoDataDict[data.Id] = data;
            }
            Debug.Log("coin");
            CoinData[] coins = LoadJsonData<CoinData[]>("coin");
            foreach (CoinData data in coins)
            {
                _CoinDataDict[data.Id] = data;
            }

            Debug.Log("oranment");
            OrnamentData[] ornaments = LoadJsonData<OrnamentData[]>("ornament");
            foreach (OrnamentData data in ornaments)
            {
                _OrnamentDataDict[data.Id] = data;
            }

            Debug.Log("route");
            // The route file is parsed by AbilityCalculator.ParseRoutes. Each resulting route is
            // appended to the list for its Order value, in parse order.
            JsonData routeJson = JsonMapper.ToObject(Resources.Load<TextAsset>("route").text);
            foreach (MapDefinition data in AbilityCalculator.ParseRoutes(routeJson))
            {
                if (!_RouteDataDict.TryGetValue(data.Order, out var routes))
                {
                    routes = new List<MapDefinition>();
                    _RouteDataDict.Add(data.Order, routes);
                }
                routes.Add(data);
            }

            Debug.Log("daily_challenge");
            DailyChallengeElementStruct[] dailyChallengeElements = LoadJsonData<DailyChallengeElementStruct[]>("daily_challenge");
            foreach (DailyChallengeElementStruct data in dailyChallengeElements)
            {
                _DailyChallengeElements[data.Id] = data;
            }
            Debug.Log("daily_repels");
            var repelsEntries = LoadJsonData<int[][]>("daily_repels");
            foreach(var item in repelsEntries)
            {
                // Rows with fewer than two ids, or with an id paired with itself, are skipped, and
                // ids after the second are ignored. For example, [4, 9, 2] stores (4, 9), while
                // [5, 5] and [7] store nothing.
                if (item.Length >= 2 && item[0] != item[1])
                {
                    var repelElements = new List<int>(2);
                    repelElements.Add(item[0]);
                    repelElements.Add(item[1]);
                    _DailyChallengeElementRepels.Add(repelElements);
                }
            }

            // The honor file's root is an object wrapping configArray. Add throws on a duplicate
            // Id, which stops Load before IsLoaded is set.
            RongYaoItemConfigArray rongArray = LoadJsonData<RongYaoItemConfigArray>("rongyao");
            _rongYaoItemConfigs = rongArray.configArray;
            _rongYaoItemConfig.Clear();
            foreach(RongYaoItemConfig item in _rongYaoItemConfigs)
            {
                _rongYaoItemConfig.Add(item.Id, item);
            }

            Debug.Log("All config loaded.");
            // The flags are set before "LOAD_CONFIG_FINISH" is sent, so listeners that check
            // IsLoaded see true.
            _Loaded = true;
            _IsLoading = false;

            EventBus.Notify("LOAD_CONFIG_FINISH");
        }

        /// <summary>
        /// 公共静态方法，从指定的文件名加载 JSON 数据并反序列化为指定类型的对象。
        /// </summary>
        /// <typeparam name="T">要反序列化为的数据类型。</typeparam>
        /// <param name="filename">Json文件名。</param>
        /// <returns>反序列化后的数据对象。</returns>
        public static T LoadJsonData<T>(string filename)
        {
            T result;

            // A file marked ready by ResourceManager is read from ResourceManager.dataPath with a
            // ".json" suffix; otherwise the TextAsset of the same name is used. This method is
            // static and can run before the manager exists.
            ResourceManager resourceManager = ModuleLocator.Get<ResourceManager>();
            if (resourceManager != null && resourceManager.IsResourceReady(filename + ".json"))
            {
                using (StreamReader r = new StreamReader(ResourceManager.dataPath + filename + ".json"))
                {
                    result = JsonMapper.ToObject<T>(r.ReadToEnd());
                }
            }
            else
            {
                // Resources.Load returns null for a missing asset, so a name found in neither
                // place throws NullReferenceException at .text.
                TextAsset textAsset = Resources.Load<TextAsset>(filename);
                result = JsonMapper.ToObject<T>(textAsset.text);
                // The parsed object keeps no reference to the text asset, so the asset is unloaded
                // right after parsing.
                Resources.UnloadAsset(textAsset);
            }

            return result;
        }

        /// <summary>
        /// 公共方法，获取指定关卡中起始标志与给定值相同的路线数据。
        /// </summary>
        /// <param name="chapter">关卡ID。</param>
        /// <param name="isStart">要匹配的起始标志。</param>
        /// <returns>路线数据列表。</returns>
        public List<MapDefinition> GetChapterRoutes(int chapter, bool isStart)
        {
            // Returns a new filtered list, or null when the chapter has no routes, so callers must
            // check for null as well as for an empty list.
            List<MapDefinition> routes = GetChapterRoutes(chapter);
            if (routes != null)
            {
                return routes.FindAll(delegate (MapDefinition r) { return r.IsStart == isStart; });
            }

            return null;
        }

        /// <summary>
        /// 公共方法，获取指定关卡的所有路线数据，找到返回路线，未找到返回null。
        /// </summary>
        /// <param name="chapter">关卡ID。</param>
        /// <returns>路线数据列表。</returns>
        public List<MapDefinition> GetChapterRoutes(int chapter)
        {
            if (_RouteDataDict.TryGetValue(chapter, out var routes))
            {
                // Returns the stored list itself, so a caller that edits it changes the routes
                // every later call sees.
                return routes;
            }

            return null;
        }

        /// <summary>
        /// 公共方法，根据章节ID和路线类型获取单条路线数据。
        /// </summary>
        /// <param name="chapter">章节ID。</param>
        /// <param name="type">路线类型。</param>
        /// <returns>路线数据。</returns>
        public MapDefinition GetRoute(int chapter, RouteType type)
        {
            if (_RouteDataDict.TryGetValue(chapter, out var routes))
            {
                // The RouteType is compared with each route's Chapter field, and the first match
                // in parse order is returned, or null when none matches.
                return routes.Find(delegate (MapDefinition r) { return type == r.Chapter; });
            }

            return null;
        }

        /// <summary>
        /// 公共方法，根据被动ID获取解锁条件。
        /// </summary>
        /// <param name="passiveId">被动ID。</param>
        /// <returns>解锁条件。</returns>
        public SlotBinding GetPassiveUnlockCondition(int passiveId)
        {
            // The dictionary indexer throws KeyNotFoundException for an id beyond the combined
            // normal and hard passive lists.
            return _PassiveUnlockCondtionDict[passiveId];
        }

        /// <summary>
        /// 私有方法，填充随机技能的排斥信息。
        /// </summary>
        /// <param name="abilitys">技能定义字典。</param>
        private void InitExcludeWeapons(Dictionary<string, KeyValue> abilitys)
        {
            // For example, an ability with Id 12 and ExcludeWeapons "3 7" adds 12 to the sets for
            // keys 3 and 7. Tokens that fail to parse, such as empty strings from double spaces,
            // are skipped.
            foreach (var kv in abilitys)
            {
                var kvExclude = kv.Value["ExcludeWeapons"];
                if (kvExclude != null)
                {
                    // The local named weaponId holds the ability's own "Id", and that id is what
                    // goes into each ban set.
                    var weaponId = kv.Value["Id"].GetInt();
                    foreach (var s in kvExclude.Value.Split(' '))
                    {
                        if (int.TryParse(s, NumberStyles.Number, null, out var weaponType))
                        {
                            if (!_BannedDict.TryGetValue(weaponType, out var banned))
                            {
                                banned = new HashSet<int>();
                                _BannedDict[weaponType] = banned;
                            }

                            banned.Add(weaponId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 公共方法，根据生成物武器ID获取生成物武器数据对象。
        /// </summary>
        /// <param name="id">生成物武器ID。</param>
        /// <returns>生成物武器数据对象。</returns>
        public WeaponData GetCreepWeaponData(int id)
        {
            // Looks only in the creep weapon table. A miss logs an error and returns null.
            if (_Creep2WeaponDict.TryGetValue(id, out var weaponData))
            {
                return weaponData;
            }
            else
            {
                Debug.LogError("Not found creep weapon data " + id);
            }

            return null;
        }

        /// <summary>
        /// 公共方法，根据子弹ID获取子弹数据对象。
        /// </summary>
        /// <param name="id">子弹ID。</param>
        /// <returns>子弹数据对象。</returns>
        public BulletData GetBulletData(int id)
        {
            if (_BulletDict.TryGetValue(id, out var bulletData))
            {
                return bulletData;
            }
            else
            {
                Debug.LogError("Not found bullet data " + id);
            }

            return null;
        }

        /// <summary>
        /// Get weapon data by weapon Id.
        /// </summary>
        public WeaponData GetWeaponData(int id)
        {
            // Checks player weapons first, then the default weapon removed from that table during
            // Load. Any other id logs an error and returns null. Before Load, _DefaultWeaponData
            // is null, so an unknown id throws here.
            if (_Npc2WeaponDict.TryGetValue(id, out var weaponData))
            {
                return weaponData;
            }
            else if (id == _DefaultWeaponData.Id)
            {
                return _DefaultWeaponData;
            }
            else
            {
                Debug.LogError("Not found weapon data " + id);
            }

            return null;
        }

        public Dictionary<int, WeaponData> GetWeaponData()
        {
            // Returns the live dictionary, without the default weapon. Changes made by callers
            // affect every later lookup.
            return _Npc2WeaponDict;
        }

        public WeaponData GetWeaponItemData(int id)
        {
            // Unlike GetWeaponData(int), this does not fall back to the default weapon and logs
            // nothing on a miss.
            if (_Npc2WeaponDict.ContainsKey(id))
            {
                return _Npc2WeaponDict[id];
            }
            else
            {
                return null;
            }
        }

        public WeaponData[] AllWeaponDatas()
        {
            // Builds a new array on each call, without the default weapon, in dictionary
            // enumeration order.
            return _Npc2WeaponDict.Values.ToArray();
        }

        /// <summary>
        /// 公共方法，根据生成物ID获取生成物数据对象。
        /// </summary>
        /// <param name="id">生成物ID。</param>
        /// <returns>生成物数据对象。</returns>
        public CreepData GetCreepData(int id)
        {
            if (_CreepDict.TryGetValue(id, out var creepData))
            {
                return creepData;
            }
            else
            {
                Debug.LogError("Not found creep data " + id);
            }

            return null;
        }

        public List<CreepData> GetCreeps()
        {
            return _CreepDict.Values.ToList();
        }

        /// <summary>
        /// 公共方法，根据宠物ID获取宠物数据对象。
        /// </summary>
        /// <param name="id">宠物ID。</param>
        /// <returns>宠物数据对象。</returns>
        public PetData GetPetData(int id)
        {
            // A pet miss logs an error and returns null, just like creep and hero misses.
            if (_EatPetDict.TryGetValue(id, out var petData))
            {
                return petData;
            }
            else
            {
                Debug.LogError("Not found pet data " + id);
            }
            return null;

        }

        /// <summary>
        /// 公共方法，获取生成物数据字典。
        /// </summary>
        /// <returns>生成物数据字典。</returns>
        public Dictionary<int, CreepData> GetCreepData()
        {
            // Returns the live creep dictionary, not a copy. The pet and hero overloads below do
            // the same.
            return _CreepDict;
        }

        /// <summary>
        /// 公共方法，获取宠物数据字典。
        /// </summary>
        /// <returns>宠物数据字典。</returns>
        public Dictionary<int, PetData> GetPetData()
        {
            return _EatPetDict;
        }
        public HeroData GetHeroData(int id)
        {
            if (_HeroDict.TryGetValue(id, out var heroData))
            {
                return heroData;
            }
            else
            {
                Debug.LogError("Not found hero data " + id);
            }
            return null;
        }

        public Dictionary<int, HeroData> GetHeroData()
        {
            return _HeroDict;
        }

        /// <summary>
        /// Get weapon blueprint data that is dropped by creep.
        /// </summary>
        /// <param name="id">Creep id.</param>
        /// <returns>Weapon blueprint data.</returns>
        public WeaponBlueprintData GetCreepDropBlueprintData(int id)
        {
            if (_CreepDropWeaponBlueprintDict.ContainsKey(id))
            {
                // The key is the creep's id, matching the CreepId key used in Load, not the
                // blueprint's own Id.
                return _CreepDropWeaponBlueprintDict[id];
            }
            return null;
        }

        public WeaponBlueprintData GetBlueprintDataInCreep(int weaponId)
        {
            // A linear scan over creep-drop blueprints matched by blueprint Id. If several creeps
            // drop the same Id, the first found in enumeration order is returned.
            foreach(var item in _CreepDropWeaponBlueprintDict)
            {
                if(item.Value.Id == weaponId)
                {
                    return item.Value;
                }
            }
            return null;
        }

        public ItemDataBase GetBlueprintData(int weaponId)
        {
            // Creep-drop blueprints take precedence, and map blueprints are checked only when no
            // creep drops this id.
            ItemDataBase data = GetBlueprintDataInCreep(weaponId);
            if(data == null)
            {
                data = GetBlueprintInMap(weaponId);
            }
            return data;
        }

        public Dictionary<int, WeaponBlueprintData> GetWeaponBlueprintData()
        {
            return _CreepDropWeaponBlueprintDict;
        }

        public Dictionary<string, KeyValue> GetAbilities(string fileName)
        {
            // Parses and caches a file from Resources/Abilities on first use. If loading or
            // parsing throws, the error is logged, nothing is cached, null is returned, and a
            // later call tries again.
            if (!_AblityDict.TryGetValue(fileName, out var abilitys))
            {
                try
                {
                    TextAsset asset = Resources.Load<TextAsset>("Abilities/" + fileName);
                    KeyValue root = KVParser.KV1.Parse(asset.text);
                    abilitys = new Dictionary<string, KeyValue>();
                    _AblityDict[fileName] = abilitys;
                    foreach (KeyValue child in root.Children)
                    {
                        abilitys[child.Key] = child;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogErrorFormat("Parse abilitiy file {0} error:{1}", fileName, e.Message);
                }
            }

            return abilitys;
        }

        

        public KeyValue GetAbility(string file, string name)
        {
            // Throws NullReferenceException when GetAbilities returns null for a file that failed
            // to load.
            if (GetAbilities(file).TryGetValue(name, out var keyValue))
            {
                return keyValue;
            }

            return null;
        }

        public KeyValue GetRandomItemAbilityById(int abilityId)
        {
            // Only reads the table built during Load. It does not consult the ability file, and it
            // logs and returns null for unknown ids.
            if (_intAblityDict.ContainsKey(abilityId))
                return _intAblityDict[abilityId];
            Debug.LogError("GetRandomItemAbilityById return null," + abilityId);
            return null;
        }

        public KeyValue GetRandomItemAbilityByName(string abilityName)
        {
            KeyValue keyValue;
            // Indexes the cache entry that Load created for the random ability file, so calling
            // this before Load throws KeyNotFoundException.
            if (_AblityDict[ItemRandomAbilityFile].TryGetValue(abilityName, out keyValue))
            {
                return keyValue;
            }

            Debug.LogError("GetRandomItemAbility return null," + abilityName);
            return null;
        }
        /// <summary>
        /// 根据技能类型获取技能Id列表
        /// </summary>
        /// <param name="abilityType"></param>
        /// <returns></returns>
        public List<int> GetRandomItemAbilityByType(string abilityType)
        {
            List<int> ablityIdList = null;
            // On a miss, the out parameter sets the list to null, so callers get null rather than
            // an empty list. A hit returns the stored list itself.
            if (!_abilityTypeDict.TryGetValue(abilityType, out ablityIdList))
            {
                Debug.LogError("GetRandomItemAbilityByType return null," + abilityType);
            }
            return ablityIdList;
        }

        public int GetRandomItemAbilityId(string abilityName)
        {
            KeyValue keyValue = GetRandomItemAbilityByName(abilityName);
            if (keyValue != null)
            {
                // Returns -1 when the name is unknown. GetRandomItemAbilityData(string) treats any
                // id of zero or below as missing.
                return keyValue["Id"].GetInt();
            }

            Debug.LogError("GetRandomItemAbilityId return -1," + abilityName);
            return -1;
        }

        public List<string> GetRandomItemAbilitiesKeys()
        {
            return _RandomAbilityIds;
        }

        public HashSet<int> GetBannedAbilityIds(int weaponId)
        {
            // Keys are numbers from ExcludeWeapons entries. A weapon that no ability excludes logs
            // an error and gets null, not an empty set.
            if (!_BannedDict.TryGetValue(weaponId, out var banned))
            {
                Debug.LogError("GetBannedAbilityIds not find:" + weaponId);
            }

            return banned;
        }

        public ChestResult GetChest(MapDef level, ChestItemRequest[] excludeTypes = null, bool bBetterChestFlag = false)
        {
            // The flag picks the better or normal chest config, and either config may be null if
            // it was incomplete at load time.
            if (bBetterChestFlag)
            {
                return ChestGenerator.RollChest(level, _BetterChestWrapper, excludeTypes);
            }
            else
            {
                return ChestGenerator.RollChest(level, _NormalChestWrapper, excludeTypes);
            }
        }

        public ChestController GetChestObject(MapDef level, ChestItemRequest[] excludeTypes = null, bool bBetterChestFlag = false)
        {
            ChestResult chestData = GetChest(level, excludeTypes, bBetterChestFlag);
            if (chestData != null)
            {
                // Returns null when the roll produced no chest; otherwise it instantiates the
                // matching prefab.
                return GetChestObject(chestData);
            }

            return null;
        }

        public ChestController GetChestObject(ChestResult chestData)
        {
            string path;
            // Guide chests reuse the basement chest prefab. Any chest type not listed returns null
            // before any asset is loaded.
            switch (chestData.ChestType)
            {
                case ChestType.wooden:
                    path = "item/woodenchest";
                    break;
                case ChestType.silver:
                    path = "item/silverchest";
                    break;
                case ChestType.golden:
                    path = "item/goldenchest";
                    break;
                case ChestType.devil:
                    path = "item/devilchest";
                    break;
                case ChestType.basement:
                    path = "item/basementchest";
                    break;
                case ChestType.guide:
                    path = "item/basementchest";
                    break;
                default:
                    return null;
            }

            // Instantiates a fresh copy of the loaded prefab and attaches the rolled result to its
            // ChestController.
            ChestController cc = Instantiate(AssetBundleManager.LoadAsset<GameObject>(path)).GetComponent<ChestController>();
            cc.Config = chestData;
            return cc;
        }

        public ChestReward OpenChest(int id, ChestResult chestData, bool bBetterChest = false)
        {
            ChestReward itemStruct;
            if (bBetterChest)
                itemStruct = ChestGenerator.RollChestReward(chestData, _BetterChestWrapper);
            else
                itemStruct = ChestGenerator.RollChestReward(chestData, _NormalChestWrapper);

            if (itemStruct != null)
            {
                // A guide chest always yields the fixed weapon id 10074. The weighted item choice
                // below is skipped for it.
                if (chestData.ChestType == ChestType.guide)
                {
                    itemStruct.ItemType = Rebellion.Item.ItemKind.Weapon;
                    itemStruct.Id = 10074;
                }
                else
                {
                    // The Probability of each entry in chestData.Items becomes its weight for
                    // RandomHelper.WeightedIndex, which picks the item kind to fill in.
                    float[] probs = new float[chestData.Items.Length];
                    for (int i = 0; i < probs.Length; ++i)
                    {
                        probs[i] = chestData.Items[i].Probability;
                    }

                    int index = RandomHelper.WeightedIndex(probs);
                    Rebellion.Item.ItemKind itemType = chestData.Items[index].ItemType;
                    switch (itemType)
                    {
                        case Rebellion.Item.ItemKind.Weapon:
                            // The weapon id comes from NpcChoicePool, using the chest type as an
                            // int and the quality already rolled. Properties gets one empty slot
                            // per weapon slot.
                            int randomId = Singleton<NpcChoicePool>.Instance.GetRandomWeaponId((int)chestData.ChestType, itemStruct.Quality);
                            itemStruct.Id = randomId;
                            itemStruct.ItemType = Rebellion.Item.ItemKind.Weapon;
                            int slotCount = CalcWeaponSlotCount(id, bBetterChest);
                            itemStruct.Properties = new KeyValue[slotCount];
                            break;
                        case Rebellion.Item.ItemKind.Ornament:
                            {
                                // Takes the first ornament returned by PickOrnaments(0, 1, 0) and
                                // throws if that result is empty.
                                int ornamentId = Singleton<OrnamentCollection>.Instance.PickOrnaments(0, 1, 0)[0].Id;
                                itemStruct.Id = ornamentId;
                                itemStruct.ItemType = Rebellion.Item.ItemKind.Ornament;
                            }
                            break;
                        case Rebellion.Item.ItemKind.Ability:
                            {
                                int ablityId = Singleton<RandomItemAbilityPool>.Instance.RandomUnlockedAbility().Id;
                                itemStruct.Id = ablityId;
                                itemStruct.ItemType = Rebellion.Item.ItemKind.Ability;
                            }
                            // Item kinds not handled here keep the Id and ItemType set by
                            // RollChestReward.
                            break;
                    }
                }

                return itemStruct;
            }

            return null;
        }

        public HeavyHitData GetHeavyHitData(float cd)
        {
            // Returns the first entry, in file order, whose AttackInterval is at most cd. With
            // intervals [2.0, 1.0, 0.5], cd 1.2 gets the 1.0 entry and cd 0.3 matches none, so it
            // falls through to the last entry. An empty array throws.
            for(int i=0; i<_heavyHitDatas.Length; i++)
            {
                if (cd >= _heavyHitDatas[i].AttackInterval)
                {
                    return _heavyHitDatas[i];
                }
            }
            return _heavyHitDatas[_heavyHitDatas.Length-1];
        }

        public KeyValue GetDanmakuData(string dmkDataName)
        {
            KeyValue tmpKD;
            // A missing name leaves the result null without logging.
            _DanmakuInfos.TryGetValue(dmkDataName, out tmpKD);
            return tmpKD;
        }

        public List<BlueprintInMapData> GetBlueprintsInMap(int stageID, int subStageID)
        {
            List<BlueprintInMapData> allItems = new List<BlueprintInMapData>();
            foreach (BlueprintInMapData data in _BlueprintDataDict.Values)
            {
                // StageId must hold at least two values: the stage and the sub-stage. A new list
                // is built on every call by scanning all map blueprints.
                if (data.StageId[0] == stageID && data.StageId[1] == subStageID)
                {
                    allItems.Add(data);
                }
            }

            return allItems;
        }

        public BlueprintInMapData GetBlueprintInMap(int id)
        {
            if (_BlueprintDataDict.TryGetValue(id, out var data))
            {
                return data;
            }

            return null;
        }

        public Dictionary<int, BlueprintInMapData> GetBlueprintsInMap()
        {
            return _BlueprintDataDict;
        }

        public LifeFlaskData GetLifeFlask(int id)
        {
            // The life flask, coin and map blueprint lookups return null silently, while ammo and
            // ornament misses also log an error.
            if (_LifeFlaskDataDict.TryGetValue(id, out var data))
            {
                return data;
            }

            return null;
        }

        public LifeFlaskData[] GetAllLifeFlask()
        {
            // The GetAll methods below copy values into a new array or list in dictionary
            // enumeration order.
            return _LifeFlaskDataDict.Values.ToArray();
        }

        public AmmoData GetAmmoData(int id)
        {
            if (_AmmoDataDict.TryGetValue(id, out var data))
            {
                return data;
            }
            Debug.LogError("no has ammo id:" + id);
            return null;
        }

        public CoinData GetCoinData(int id)
        {
            if (_CoinDataDict.TryGetValue(id, out var data))
            {
                return data;
            }

            return null;
        }

        public CoinData[] GetAllCoinData()
        {
            return _CoinDataDict.Values.ToArray();
        }

        public AmmoData[] GetAllAmmoData()
        {
            return _AmmoDataDict.Values.ToArray();
        }

        public OrnamentData GetOrnamentData(int id)
        {
            if (_OrnamentDataDict.TryGetValue(id, out var data))
            {
                return data;
            }
            Debug.LogError("GetOrnamentData return null," + id);
            return null;
        }

        public List<OrnamentData> GetAllOrnamentData()
        {
            return _OrnamentDataDict.Values.ToList();
        }

        public RandomItemAbilityData GetRandomItemAbilityData(int id)
        {
            KeyValue keyValue = GetRandomItemAbilityById(id);
            if (keyValue == null)
            {
                return null;
            }

            // Builds a new data object on each call with Type fixed at 6 and Scale 1. Texture and
            // Quality come from the KV node's "AbilityTexture" and "Color" children.
            RandomItemAbilityData data = new RandomItemAbilityData();
            data.Type = 6;
            data.Id = id;
            data.Name = keyValue.Key;
            data.Scale = 1f;

            // A missing child is logged but does not stop the build, so the field keeps its
            // default value.
            if (keyValue["AbilityTexture"] == null)
            {
                Debug.LogError("RandomItemAbility no AbilityTexture," + keyValue.Key);
            }
            else
            {
                data.Texture = keyValue["AbilityTexture"].Value;
            }

            if (keyValue["Color"] == null)
            {
                Debug.LogError("RandomItemAbility no Color," + keyValue.Key);
            }
            else
            {
                data.Quality = keyValue["Color"].GetInt();
            }

            return data;
        }

        public RandomItemAbilityData GetRandomItemAbilityData(string abilityName)
        {
            // A name lookup failure gives -1, which the check below turns into null.
            int abilityId = GetRandomItemAbilityId(abilityName);
            if (abilityId <= 0)
            {
                return null;
            }
            return GetRandomItemAbilityData(abilityId);
        }

        public ItemDataBase GetPickUpItemData(Rebellion.Item.ItemKind itemType, int id)
        {
            // Each item kind goes to its own lookup. Kinds not listed return null, and Weapon uses
            // the lookup that can also return the default weapon.
            switch (itemType)
            {
                case Rebellion.Item.ItemKind.Weapon:
                    return GetWeaponData(id);
                case Rebellion.Item.ItemKind.Ammo:
                    return GetAmmoData(id);
                case Rebellion.Item.ItemKind.Coin:
                    return GetCoinData(id);
                case Rebellion.Item.ItemKind.LifeFlask:
                    return GetLifeFlask(id);
                case Rebellion.Item.ItemKind.Blueprint:
                    return GetBlueprintData(id);
                case Rebellion.Item.ItemKind.Ornament:
                    return GetOrnamentData(id);
                case Rebellion.Item.ItemKind.Ability:
                    return GetRandomItemAbilityData(id);
            }

            return null;
        }

        public int CalcWeaponSlotCount(int chapter, bool bBetterChest)
        {
            // Returns 3 for every chapter and chest kind, so OpenChest always gives a weapon three
            // empty property slots.
            return 3;
        }
        public DailyChallengeElementStruct GetDailyChallengeElement(int id)
        {
            // An unknown element id logs an error and returns null.
            if (_DailyChallengeElements.TryGetValue(id, out var data)) {
                return data;
            }
            Debug.LogError("no has element id:" + id);
            return null;
        }

        public DailyChallengeElementStruct[] GetAllDailyChallengeElements()
        {
            return _DailyChallengeElements.Values.ToArray();
        }

        public List<int> GetDailyChallengeElementRepels(int id)
        {
            var result = new List<int>();
            // Pairs work in both directions. With pairs (4, 9) and (1, 4), id 4 returns [9, 1]. A
            // pair listed twice gives its partner twice.
            for (int i = 0; i < _DailyChallengeElementRepels.Count; i++)
            {
                var item = _DailyChallengeElementRepels[i];
                if(item[0] == id)
                {
                    result.Add(item[1]);
                }
                else if (item[1] == id)
                {
                    result.Add(item[0]);
                }
            }
            return result;
        }
        public RongYaoItemConfig[] GetAllRongYaoConfig()
        {
            // Returns the array loaded from the file itself, in file order, so edits made by
            // callers change the stored configs.
            return _rongYaoItemConfigs;
        }
        public RongYaoItemConfig GetRongYaoConfig(int id)
        {
            // Unknown ids return null without logging.
            if (_rongYaoItemConfig.ContainsKey(id))
            {
                return _rongYaoItemConfig[id];
            }
            return null;
        }
    }
}
