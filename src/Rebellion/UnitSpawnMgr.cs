/*
 * Plans and spawns the units of a run and reacts to their deaths. DecideAllCreeps fills each
 * normal room with waves of GridPosition entries and spreads coin, ammo, soul-piece and life-flask
 * rewards across them. SpawnCreeps later turns one wave at a time into live creeps and copies
 * those rewards onto each unit as stat components. Creeps, heroes, pets and summons all pass
 * through the core SpawnUnit, which places them and raises UnitSpawned; ByFormIndex then ties
 * creeps to their room, to OnCreepKilled and to map modifiers. OnCreepKilled and OnBossDied drive
 * the next wave, room clearing, supply pickups, drops and statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using Rebellion.DropItem;
using Rebellion.Item;
using Promises;
using UnityEngine;
using KVLib;
using Utils;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace Rebellion
{
    /// <summary>
    /// Scene singleton. Instance returns whichever component ran Awake last, and the spawning
    /// methods expect the map system fetched in Start to be ready.
    /// </summary>
    public class UnitSpawnMgr : MonoBehaviour
    {
        /// <summary>
        /// Creeps are re-parented here by SpawnCreep and by the summon path of the owner-based
        /// SpawnUnit.
        /// </summary>
        public Transform CreepHolder;
        /// <summary>
        /// CreateThinker places its bare helper objects under this transform.
        /// </summary>
        public Transform ThinkerHolder;
        /// <summary>
        /// LoadBossMessageCanvas instantiates this when a boss fight starts, keeping at most one
        /// live copy.
        /// </summary>
        public GameObject BossMessageCanvasPrefab;

        private MapSystem m_MapSystem;
        /// <summary>
        /// The live banner copy. It is null, or a destroyed object, whenever no boss fight is
        /// showing.
        /// </summary>
        private GameObject m_BossMessageCanvas;
        private static UnitSpawnMgr sInst;

        /// <summary>
        /// Shared result buffer for the overlap query in FindUnitsOfArea. At most 100 colliders are
        /// reported per call, and the buffer is cleared after each use.
        /// </summary>
        private Collider2D[] p_Cols = new Collider2D[100];

        public static UnitSpawnMgr Instance
        {
            get { return sInst; }
        }

        private void Awake()
        {
            // Instance stays null until this runs.
            sInst = this;
        }

        private void Start()
        {
            // The map system is fetched in Start, not Awake, so any method that reads m_MapSystem
            // fails if it is called before this component's Start.
            m_MapSystem = MapSystem.Instance2;
        }

        //生成 传送门连接的两个房间怪物
        public void SpawnCreepsInCurMapContactMaps()
        {
            // Pre-spawns the next pending wave of each normal room behind a door of the current
            // room. It passes bActiveAi false, so those creeps stand immune and idle until the
            // player enters. Directions are walked from Left up to, but not including, Max.
            Room mapData = m_MapSystem.Maps.CurrentRoom;
            Room mapDef;

            for (Direction2 direction = Direction2.Left; direction < Direction2.Max; ++direction)
            {
                int mapIndex = mapData.GetDoor(direction).SourceMapId;
                // A SourceMapId of -1 marks a side with no linked room.
                if (mapIndex != -1)
                {
                    mapDef = m_MapSystem.Maps.GetRoom(mapIndex);
                    // Only normal rooms receive spawn lists from DecideAllCreeps, so rooms of
                    // other kinds are skipped.
                    if (mapDef.Kind == MapCellType.Normal)
                    {
                        SpawnCreeps(mapIndex, false);
                    }
                }
            }
        }

        /// <summary>
        /// Plans every normal room's waves before any creep exists. Each room gets EnemyCount waves
        /// of GridPosition entries, and every entry from every room also goes into lstMonsters, so
        /// coins, ammo and soul pieces can be split across the whole level afterward. The entries
        /// are shared objects. Writing Row, Column, Depth or Group here is therefore what
        /// SpawnCreeps later reads from the room's spawn lists.
        /// </summary>
        public void DecideAllCreeps()
        {
            List<Room> lstMaps = m_MapSystem.Maps.RoomConfigs.FindAll(room => room.Kind == MapCellType.Normal);

            List<GridPosition> lstMonsters = new List<GridPosition>();
            // Multiplies each configured monster count. Example: a count of 3 at rate 1.5 gives
            // 4.5. The loop l < spawnCount then runs for l = 0 to 4, so 5 entries are created.
            float monsterNumRate = m_MapSystem.CurrentUnit.MinDifficulty;
            MonsterType dailyChallengeType;
            // In daily mode WolfMode outranks EliteMode. With neither, or outside daily mode, the
            // unit's Boss value selects the monster pool.
            if (GameController.Instance.GameMode == GameMode.Daily)
            {
                if (GameController.Instance.DailyChallenge.MoreMonsters)
                    monsterNumRate *= 1.5f;
                if (GameController.Instance.DailyChallenge.WolfMode)
                    dailyChallengeType = MonsterType.DailyChallengeWolf;
                else if (GameController.Instance.DailyChallenge.EliteMode)
                    dailyChallengeType = MonsterType.DailyChallengeBadass;
                else
                    dailyChallengeType = m_MapSystem.CurrentUnit.Boss;
            }
            else
            {
                dailyChallengeType = m_MapSystem.CurrentUnit.Boss;
            }

            for (int i = 0; i < lstMaps.Count; ++i)
            {
                Room map = lstMaps[i];
                // Holds one name per wave. Each name becomes the comma-joined ids of the groups in
                // that wave, and it is sent as monsters_order_id when the wave spawns or is
                // cleared.
                map.Names = new string[map.EnemyCount];
                List<List<Monster_Spawn_Struct>> monsters = m_MapSystem.RandSelectMonsterSpawnInfo(map.EnemyCount, dailyChallengeType, MapSize.Medium);
                // A null result ends the whole method. Later rooms get no waves, and the coin,
                // ammo and soul-piece splits below are skipped.
                if (monsters == null)
                    return;
                RandomHelper.ShuffleList(monsters);
                // beginIndex and endIndex bracket this room's entries inside lstMonsters, so the
                // life flask below lands on a monster of this room.
                int beginIndex = lstMonsters.Count;
                for (int j = 0; j < monsters.Count; j++)
                {
                    string id = "";
                    for (int k = 0; k < monsters[j].Count; ++k)
                    {
                        var ms = monsters[j][k];
                        // Builds a string such as "12,15," with one id and a comma per group.
                        id += ms.Id + ",";
                        List<Monster_Spawn_Struct.Monster_Count> monsterCount = ms.Monsters;
                        foreach (var monsterCreepConfig in monsterCount)
                        {
                            // Each monster id in the group goes to ManageCreepByTrashMan before
                            // any spawn entries are created for it.
                            ManageCreepByTrashMan(monsterCreepConfig.MonsterId);
                        }
                        for (var index = 0; index < monsterCount.Count; index++)
                        {
                            var monsterCreepConfig = monsterCount[index];
                            float spawnCount = monsterCreepConfig.Count * monsterNumRate;
                            for (int l = 0; l < spawnCount; ++l)
                            {
                                // The X of this entry is what SpawnCreeps later passes as the
                                // creep id. Each entry is added both to wave j of the room and to
                                // the level-wide list.
                                GridPosition monster = new GridPosition(monsterCreepConfig.MonsterId, 1);
                                map.AddSpawn(j, monster);
                                lstMonsters.Add(monster);
                            }
                        }
                    }
                    // Drops the trailing comma, so "12,15," becomes "12,15".
                    map.Names[j] = id.Substring(0, id.Length - 1);
                    Debug.Log("怪物组合：" + map.Names[j]);
                }

                int endIndex = lstMonsters.Count;
                LifeFlaskDropInMapStruct lifeFlaskDropInMapData = ConfigManager.Instance.LifeFlaskDrops.Find(m_MapSystem.ChapterIndex, m_MapSystem.RegionIndex, m_MapSystem.CurrentUnit.Boss);
                // Makes a weighted pick over four slots: three flask weights and one weight for no
                // flask.
                int lifeFlaskSelect = RandomHelper.WeightedIndex(new float[] { lifeFlaskDropInMapData.LifeFlask1, lifeFlaskDropInMapData.LifeFlask2, lifeFlaskDropInMapData.LifeFlask3, lifeFlaskDropInMapData.None });
                int flaskId = -1;
                // Slot 0 gives flask id 0, slot 1 gives 1 and slot 2 gives 3. The none slot leaves
                // -1, which SpawnCreeps reads as no flask.
                switch (lifeFlaskSelect)
                {
                    case 0:
                        flaskId = 0;
                        break;
                    case 1:
                        flaskId = 1;
                        break;
                    case 2:
                        flaskId = 3;
                        break;
                    default:
                        break;
                }
                if (flaskId != -1)
                {
                    // The integer form of Random.Range excludes its max. With beginIndex 10 and
                    // endIndex 16, one of entries 10 to 15 gets the flask id in Group.
                    int randomSelect = Random.Range(beginIndex, endIndex);
                    lstMonsters[randomSelect].Group = flaskId;
                }
            }


            if (lstMonsters.Count > 0)
            {
                // This is a copy of the list. Sorting and removing leave lstMonsters untouched,
                // while Row writes still reach the shared entries.
                List<GridPosition> list = new List<GridPosition>(lstMonsters);
                var lstgold = ConfigManager.Instance.Coins;
                float rawGoldRate = m_MapSystem.CurrentUnit.MaxDifficulty;
                // Level coins are one roll multiplied by the number of normal rooms, then scaled
                // by MaxDifficulty and rounded. Example: a roll of 40 over 5 rooms at 1.2 gives
                // 240.
                int mapGold = lstgold.RollCoins(m_MapSystem.ChapterIndex, m_MapSystem.RegionIndex, m_MapSystem.CurrentHolder.Value.Chapter) * lstMaps.Count;
                mapGold = Mathf.RoundToInt(mapGold * rawGoldRate);

                Debug.Log("关卡总金币：" + mapGold);
                if (mapGold > 0)
                {
                    int[] goldCount = CoinTable.SplitCoinsRandomly(mapGold, list.Count);
                    var goldSize = goldCount.Length;
                    // Orders entries by largest Y first.
                    list.Sort((a, b) => b.Y - a.Y);
                    // Integer Range excludes the max. With 10 amounts, bossNum is 2, 3 or 4; with
                    // 3 amounts it is 2 or 3; with 1 amount it is 1. The first bossNum split
                    // amounts go to the entries with the highest Y.
                    var bossNum = Random.Range(Mathf.Min(2, goldSize), Mathf.Min(4, goldSize) + 1);
                    for (int i = 0; i < bossNum; ++i)
                        list[i].Row = goldCount[i];

                    // After those entries are removed, the remaining amounts are dealt to the
                    // other entries in shuffled order. The index is offset by bossNum because the
                    // list now starts after the removed entries.
                    list.RemoveRange(0, bossNum);
                    RandomHelper.ShuffleList(list);
                    for (int i = bossNum; i < goldSize; ++i)
                        list[i - bossNum].Row = goldCount[i];
                }

                // Ammo follows the same highest-Y-first-then-shuffled pattern as coins, writing
                // into Column. It has no difficulty factor.
                list = new List<GridPosition>(lstMonsters);
                var lstAmmo = ConfigManager.Instance.Ammo;
                int mapAmmo = lstAmmo.RollAmmo(m_MapSystem.ChapterIndex, m_MapSystem.RegionIndex,
                    m_MapSystem.CurrentHolder.Value.Chapter) * lstMaps.Count;
                mapAmmo = Mathf.RoundToInt(mapAmmo);
                Debug.Log("关卡总弹夹：" + mapAmmo);
                if (mapAmmo > 0)
                {
                    int[] ammoCount = AmmoTable.SplitRandomly(mapAmmo, list.Count);
                    var ammoSize = ammoCount.Length;
                    list.Sort((a, b) => b.Y - a.Y);

                    // Applies the same 2-to-4 rule as coins, capped by the number of split
                    // amounts.
                    var bossAmmoNum = Random.Range(Mathf.Min(2, ammoSize), Mathf.Min(4, ammoSize) + 1);
                    for (int i = 0; i < bossAmmoNum; ++i)
                        list[i].Column = ammoCount[i];

                    list.RemoveRange(0, bossAmmoNum);
                    RandomHelper.ShuffleList(list);
                    for (int i = bossAmmoNum; i < ammoSize; ++i)
                        list[i - bossAmmoNum].Column = ammoCount[i];
                }

                // One picked soul-piece count is scaled by the unit's Weight and rounded, then
                // split into parts. After a shuffle, the first entries receive those parts in
                // Depth, so random monsters carry them.
                List<GridPosition> soulPiecePositions = new List<GridPosition>(lstMonsters);
                var lstSoulPiece = ConfigManager.Instance.SoulPieces;
                float mapCount = m_MapSystem.CurrentUnit.Weight;
                int soulPiece = lstSoulPiece.PickCount();
                soulPiece = Mathf.RoundToInt(soulPiece * mapCount);
                if (soulPiece > 0)
                {
                    var soulPieceCount = WeightedCountPicker.SplitIntoParts(soulPiece, soulPiecePositions.Count);
                    RandomHelper.ShuffleList(soulPiecePositions);
                    for (var i = 0; i < soulPieceCount.Length; i++)
                    {
                        soulPiecePositions[i].Depth = soulPieceCount[i];
                    }
                }
            }
        }

        /// <summary>
        /// Turns the next wave of a room into live creeps. UnitThreshold counts the waves already
        /// taken: with EnemyCount 3 it goes 0, 1, 2, and the room is finished once it reaches 3.
        /// bActiveAi false is the pre-spawn path used for neighbouring rooms.
        /// </summary>
        private void SpawnCreeps(int mapIndex, bool bActiveAi = true)
        {
            Room mapDef = m_MapSystem.Maps.GetRoom(mapIndex);

            //刷完最后一波怪物
            if (mapDef.UnitThreshold >= mapDef.EnemyCount)
                return;

            // This is a post-increment. Wave UnitThreshold is read, and the counter moves on even
            // when that wave turns out to be null.
            List<GridPosition> spawnCreeps = mapDef.GetSpawnList(mapDef.UnitThreshold++);
            if (spawnCreeps == null)
            {
                Debug.LogError("没有数据，生成下一波!");
                // A missing wave is skipped by recursing to the next one. The threshold check
                // above ends the recursion once the waves run out.
                SpawnCreeps(mapIndex, bActiveAi);
                return;
            }
            var currentMap = StatTracker.Instance.SpawnMonstersOrderMessage;
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("user_id", PlayerProfile.Instance.DeviceId);
            param.Add("hero_id", GameController.Instance.HeroEntity.Rank);
            // UnitThreshold was already incremented, so subtracting 1 names the wave just taken.
            param.Add("monsters_order_id", mapDef.Names[mapDef.UnitThreshold - 1]);
            Umeng.AnalyticsTracker.TrackEvent(currentMap, param);

            Rect spawnArea = mapDef.WorldBounds;
            float width = mapDef.LeftDoor.WorldRect.width;
            float newWidth = mapDef.RightDoor.WorldRect.width;
            float height = mapDef.BottomDoor.WorldRect.height;
            float newHeight = mapDef.TopDoor.WorldRect.height;
            // Shrinks the room's world bounds by the door strip on each side. Example: bounds at
            // (0,0) of size 20x12, with left and right doors 2 wide and bottom and top doors 1
            // high, give a spawn area at (2,1) of size 16x10.
            spawnArea.position += new Vector2(width, height);
            spawnArea.size -= new Vector2(width + newWidth, height + newHeight);

            Vector2 xyMin = spawnArea.min;
            Vector2 xyMax = spawnArea.max;

            foreach (GridPosition cmd in spawnCreeps)
            {
                // Picks a random point in that area. The core SpawnUnit may then move it to a free
                // point of the room through FindPointEmpty.
                Vector2 pos = new Vector2(Random.Range(xyMin.x, xyMax.x), Random.Range(xyMin.y, xyMax.y));
                // SpawnCreep returns null on any exception, and such entries get none of the steps
                // below.
                UnitController unitCtrl = SpawnCreep(cmd.X, pos, mapIndex);
                if (unitCtrl != null)
                {
                    Unit2 unit = unitCtrl.Data;
                    // Rewards planned in DecideAllCreeps are attached as components. Row becomes
                    // gold, Column becomes ammo, and Depth becomes soul pieces when it is
                    // positive.
                    unit.AddComponent(new GoldStat(cmd.Row));
                    unitCtrl.UpdateProperty(StatType.Gold);

                    unit.AddComponent(new AmmoStat(cmd.Column));
                    unitCtrl.UpdateProperty(StatType.Ammo);

                    if (cmd.Depth > 0)
                    {
                        unit.AddComponent(new NotifyingStat2(cmd.Depth));
                        unitCtrl.UpdateProperty(StatType.SoulPiece);
                    }

                    // A Group of -1 means no flask; any other value is the flask id the holder carries.
                    if (cmd.Group > -1)
                    {
                        unit.AddComponent(new IntValueHolder(cmd.Group));
                    }

                    // SpawnCreep has already run ByFormIndex with AI on. For a room other than the
                    // current one, that made the creep immune and turned its AI off. This path
                    // adds DamageImmue as well and disables any AiBrain, so the creep waits.
                    if (!bActiveAi)
                    {
                        unitCtrl.Data.AddStatus(UnitState2.DamageImmue);
                        AiBrain ai = unitCtrl.GetComponent<AiBrain>();
                        if (ai)
                        {
                            ai.enabled = bActiveAi;
                        }
                    }
                    else
                    {
                        // Live creeps stay hidden until the spawn animation's promise resolves,
                        // and only then become active.
                        unitCtrl.gameObject.SetActive(false);
                        unitCtrl.GetComponent<ModelSpineCmp>().PlaySpawnAnimation().Then(done => {
                            unitCtrl.gameObject.SetActive(true);
                        });
                    }
                }
            }

            // Set after every wave, including pre-spawned ones.
            mapDef.IsLocked = true;
        }

        /// <summary>
        /// Looks up the hero config and spawns through the core SpawnUnit with formIndex -1, so the
        /// position snaps to the nearest free layout space. When applyModifier is set, it raises
        /// HeroSpawned and subscribes OnHeroStateChanged. The id is stored in
        /// PlayerData.ExtraCounter in either case.
        /// </summary>
        public UnitController SpawnHero(int id, Vector3 pos, bool applyModifier = true)
        {
            HeroData heroData = ConfigManager.Instance.GetHeroData(id);
            if (heroData == null)
            {
                Debug.LogError("SpawnHero() data is null");
            }

            UnitController unitCtrl = SpawnUnit(
                id,
                UnitKind.Hero,
                heroData.Prefab,
                (Vector2)pos, -1, false
            );
            if (unitCtrl.Data == null)
            {
                Debug.LogError("SpawnHero() unitCtrl.NewUnit is null");
            }

            if (applyModifier)
            {
                if (HeroSpawned != null)
                    HeroSpawned(unitCtrl.Data);
                unitCtrl.StateChanged += OnHeroStateChanged;
            }
            ModuleLocator.Get<PlayerData>().ExtraCounter = id;
            return unitCtrl;
        }

        public void RemoveHero(UnitController unit)
        {

        }
        /// <summary>
        /// Restores a hero from a save. It spawns the hero with modifiers and hands the save to
        /// HeroCmp. With showSpawnAnim, the hero gets a 4-second damage-immune modifier and every
        /// UnitComponent is disabled until the spawn animation finishes; then the model colour is
        /// reset and the components are re-enabled.
        /// </summary>
        public UnitController SpawnHero(DataBundle save, Vector3 pos, bool showSpawnAnim)
        {
            var hero = SpawnHero(save.HeroId, pos, true);
            var heroComp = hero.GetComponent<HeroCmp>();
            heroComp.SetSave(save);
            if (showSpawnAnim)
            {
                var imdto = new Ability2(hero.Data, hero.Data, "damage_immune_when_respawn");
                imdto.SetState(UnitState2.DamageImmue, true);
                imdto.DurationSeconds = 4;
                hero.GetComponent<UnitModifierCmp>().AddModifier(imdto);
                // The array captured here is the one re-enabled later, so components added during
                // the animation are not touched.
                var comps = hero.GetComponents<UnitComponent>();
                for (int i = 0; i < comps.Length; i++)
                {
                    comps[i].enabled = false;
                }
                hero.GetComponent<ModelSpineCmp>().PlaySpawnAnimation().Then(done =>
                {
                    hero.GetComponent<ModelSpineCmp>().ResetColor();
                    for (int i = 0; i < comps.Length; i++)
                    {
                        comps[i].enabled = true;
                    }
                });
            }
            else
            {
                // Without the animation, only the colour reset runs.
                hero.GetComponent<ModelSpineCmp>().ResetColor();
            }
            return hero;
        }
        /// <summary>
        /// Runs the same steps as the DataBundle overload, for a HeroArchive save.
        /// </summary>
        public UnitController SpawnHero(HeroArchive save, Vector3 pos, bool showSpawnAnim)
        {
            var hero = SpawnHero(save.HeroId, pos, true);
            var heroComp = hero.GetComponent<HeroCmp>();
            heroComp.SetSave(save);
            if (showSpawnAnim)
            {
                var imdto = new Ability2(hero.Data, hero.Data, "damage_immune_when_respawn");
                imdto.SetState(UnitState2.DamageImmue, true);
                imdto.DurationSeconds = 4;
                hero.GetComponent<UnitModifierCmp>().AddModifier(imdto);
                var comps = hero.GetComponents<UnitComponent>();
                for (int i = 0; i < comps.Length; i++)
                {
                    comps[i].enabled = false;
                }
                hero.GetComponent<ModelSpineCmp>().PlaySpawnAnimation().Then(done =>
                {
                    hero.GetComponent<ModelSpineCmp>().ResetColor();
                    for (int i = 0; i < comps.Length; i++)
                    {
                        comps[i].enabled = true;
                    }
                });
            }
            else
            {
                hero.GetComponent<ModelSpineCmp>().ResetColor();
            }
            return hero;
        }
        /// <summary>
        /// Pets take the owner's team, are never turned into creeps, and skip the seekPos search in
        /// UnitSpawner.
        /// </summary>
        public UnitController SpawnPet(Unit2 owner, int id, Vector3 pos)
        {
            PetData petData = ConfigManager.Instance.GetPetData(id);

            return SpawnUnit(
                owner,
                id,
                petData.Prefab,
                (Vector2)pos, false, false, false
            );
        }

        /// <summary>
        /// Spawns a configured creep at pos for room formIndex and parents it to CreepHolder.
        /// Creep-team units are registered through ByFormIndex. Any exception, including a missing
        /// config, is logged and gives null.
        /// </summary>
        public UnitController SpawnCreep(int id, Vector3 pos, int formIndex,
            UnitKind type = UnitKind.Creep, bool bActiveAi = true)
        {
            try
            {
                CreepData data = ConfigManager.Instance.GetCreepData(id);
                UnitController unitCtrl = SpawnUnit(
                    id,
                    type,
                    data.Prefab,
                    (Vector2)pos, formIndex
                );
                unitCtrl.transform.parent = CreepHolder;

                if (unitCtrl.Data.Team == UnitKind.Creep)
                {
                    ByFormIndex(unitCtrl, formIndex, bActiveAi);
                }

                return unitCtrl;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Spawn creep error {0},{1},{2}", id.ToString(), e.Message, e.StackTrace);
            }

            return null;
        }


        /// <summary>
        /// Resolves the creep's prefab name and passes it to AssetBundleManager.GetRecycleBin.
        /// DecideAllCreeps calls this for each monster id of every chosen group.
        /// </summary>
        public void ManageCreepByTrashMan(int id)
        {
            CreepData data = ConfigManager.Instance.GetCreepData(id);
            AssetBundleManager.GetRecycleBin(data.Prefab);
        }

        /// <summary>
        /// Wakes the boss already placed in the current room. It hooks OnBossDied, prepares the
        /// boss's drops and shows the boss banner, then pans the camera to the boss before waking
        /// it.
        /// </summary>
        public void SpawnBoss()
        {
            Room map = m_MapSystem.Maps.CurrentRoom;
            var bossCtrl = map.Boss;
            bossCtrl.Died += OnBossDied;
            bossCtrl.InitDropItem();
            LoadBossMessageCanvas();
            BossMessageUI.Instance.SetBossMessage(bossCtrl.Stats, false, 0);

            // look at the boss
            CameraController cam = CameraController.Instance;
            Transform originTarget = cam.FollowTarget;
            // Following is cleared so the pan is not overridden. The original target is restored,
            // and the organs stop being invincible, only after the one-second pan and then Wakeup
            // have both resolved.
            cam.FollowTarget = null;
            Promise.Sequence(new Func<IPromise2>[]
            {
                () => cam.MoveToLookAt(bossCtrl.OriginPosition(), 1f),
                () => bossCtrl.Wakeup()
            }).Then(() =>
            {
                cam.FollowTarget = originTarget;
                bossCtrl.AllOrgansInvincible = false;
            });
            // The boss does not come through SpawnUnit here, so UnitSpawned is raised by hand.
            if (UnitSpawned != null)
                UnitSpawned(bossCtrl.Unit.Controller.Data);

            var currentMap = StatTracker.Instance.MeetBossMessage;
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("user_id", PlayerProfile.Instance.DeviceId);
            param.Add("hero_id", GameController.Instance.HeroEntity.Rank);
            param.Add("boss_id", LocalizationManager.Translate(bossCtrl.Name));
            Umeng.AnalyticsTracker.TrackEvent(currentMap, param);
        }
        /// <summary>
        /// Spawns a unit on behalf of owner. The room is looked up from pos, and the team is copied
        /// from the owner unless newIsCreep forces the creep team, both for the spawn and on the
        /// data afterward. The unit is registered with the owner's SummonCmp. Units that are both
        /// creep team and creep kind are wired through ByFormIndex and parented under CreepHolder.
        /// </summary>
        public UnitController SpawnUnit(Unit2 owner, int newUnitId, string prefab, Vector2 pos, bool newIsCreep = false, bool bActiveAi = true, bool seekPos = true)
        {
            owner.GetController();
            // This room index becomes BornMapIndex of the new unit and is also the room
            // ByFormIndex uses.
            int mapIndex = m_MapSystem.Maps.FindRoomAt(pos);
            UnitKind type = owner.Team;
            if (newIsCreep)
                type = UnitKind.Creep;

            UnitController unitCtrl = SpawnUnit(newUnitId, type, prefab, pos, mapIndex, seekPos);
            unitCtrl.Owner = owner;
            if (newIsCreep)
                unitCtrl.Data.Team = UnitKind.Creep;

            SummonCmp summonComp = owner.GetOrAddSceneComponent<SummonCmp>();
            if (summonComp != null)
            {
                summonComp.SummonUnit(unitCtrl.Data);
            }

            if (unitCtrl.Data.Team == UnitKind.Creep &&
                unitCtrl.Data.Kind == UnitKind2.Creep)
            {
                ByFormIndex(unitCtrl, mapIndex, bActiveAi);
                unitCtrl.transform.SetParent(CreepHolder);
            }

            return unitCtrl;
        }

        /// <summary>
        /// Core spawn: creates the unit through UnitSpawner, then places it. formIndex -1 means no
        /// room, so the nearest free layout space near pos is used. Any other index asks
        /// MapSystem.FindPointEmpty for a free point in that room. With no layout cells, or no free
        /// spot, the unit stays at pos. It raises UnitSpawned for each unit it creates.
        /// </summary>
        public UnitController SpawnUnit(int newUnitId, UnitKind type, string prefab, Vector2 pos, int formIndex, bool seekPos = true)
        {
            UnitController newUnitCtrl =
                Singleton<UnitSpawner>.Instance.SpawnUnit(prefab, newUnitId, type, (Vector3)pos, seekPos);

            if (formIndex == -1)
            {
                if (m_MapSystem.Layout.Cells == null)
                {
                    Debug.LogWarning("no space to spawn!");
                    newUnitCtrl.transform.position = pos;
                }
                else
                {
                    var newPos = m_MapSystem.Layout.FindNearestSpaceFromWorld(pos, 3, 0);
                    if (newPos != null) newUnitCtrl.transform.position = newPos.Value;
                    else
                    {
                        Debug.LogWarning("no space to spawn!");
                        newUnitCtrl.transform.position = pos;
                    }
                }
            }
            else
            {
                if (m_MapSystem.Layout.Cells == null)
                {
                    Debug.LogWarning("no space to spawn!");
                    newUnitCtrl.transform.position = pos;
                }
                else
                {
                    var newPos = m_MapSystem.FindPointEmpty(pos, formIndex);
                    if (newPos != null) newUnitCtrl.transform.position = newPos.Value;
                    else
                    {
                        Debug.LogWarning("no space to spawn!");
                        newUnitCtrl.transform.position = pos;
                    }
                }
            }            

            // OnCreepKilled uses this to find the room the creep must be removed from. Heroes get
            // -1.
            newUnitCtrl.BornMapIndex = formIndex;
            
            if (UnitSpawned != null)
                UnitSpawned(newUnitCtrl.Data);

            return newUnitCtrl;
        }

        /// <summary>
        /// Handles the boss's death: unsubscribes itself, closes the banner, raises the clear and
        /// BossDefeated events and records statistics. It then chooses between the end-of-run
        /// screens and the exit portal.
        /// </summary>
        private void OnBossDied(BossController boss)
        {
            boss.Died -= OnBossDied;
            UnloadBossMessageCanvas();

            Debug.Log("pass");
            OnClearCreep();
            GameController.Instance.OnClearMap();
            GameController.Instance.OnExitFight();

            if (BossDefeated != null)
                BossDefeated(boss);

            GameController.Instance.OnClearChapterEvent(m_MapSystem.ChapterIndex, m_MapSystem.RegionIndex);
            ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.BossKilled, 1);
            AchievementManager.Instance.TryLoad(AchievementTrigger.KillCreap, 1);
            float cameraSize = 7;
            // Tweens a local value from 7 to 6 over 2 seconds and pushes each step to the camera's
            // orthographic size.
            DOTween.To(() => cameraSize, value => cameraSize = value, 6, 2)
                .OnUpdate(() => { CameraController.Instance.OrthographicSize = cameraSize; });

            var currentMap = StatTracker.Instance.DefeatBossMessage;
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("user_id", PlayerProfile.Instance.DeviceId);
            param.Add("hero_id", GameController.Instance.HeroEntity.Rank);
            param.Add("boss_id", LocalizationManager.Translate(boss.Name));
            Umeng.AnalyticsTracker.TrackEvent(currentMap, param);


            Unit2 hero = GameController.Instance.HeroEntity;
            MapDefinition mapArea;
            // Daily mode on its last chapter opens the end window only if the hero exists and is
            // not IsActive. Normal modes on the last chapter track the stage clear and show the
            // pass screen when a hero exists. Any other chapter shows the portal.
            if (GameController.Instance.GameMode == GameMode.Daily)
            {
                if (MapSystem.Instance2.IsLastChapter(GameController.Instance.GameMode))
                {
                    if (hero != null && !hero.IsActive)
                    {
                        GameController.Instance.OnFinishDailyChallenge(true);

                        GameController.Instance.DailyChallenge.DeactivateChallenges();
                        DailyChallengeEndUI ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.DailyChallengeEnd,
                            GameUI.Instance.transform.parent, 0.8f).GetComponent<DailyChallengeEndUI>();
                        var heroData = DailyChallengeEndUI.GetHeroData(GameController.Instance.HeroEntity, true);
                        HeroLoadout calcStruct =
                            HeroLoadout.FromHeroData(GameController.Instance.HeroEntity);
                        ui.Init(heroData, calcStruct);
                    }

                }
                else
                {
                    boss.ShowProtal();
                }
            }
            else
            {
                if (MapSystem.Instance2.IsLastChapter(GameController.Instance.GameMode))
                {
                    if (hero != null)
                    {
                        ModuleLocator.Get<CollectionManager>().TrackStageClear(hero.Rank);
                        GameUI.Instance.ShowGamePass();
                    }
                }
                else
                {
                    boss.ShowProtal();
                }
            }

            if (hero != null)
            {
                Health2 heroCmp = hero.FindComponent<Health2>();
                // The third argument is true only when the hero's current health equals its
                // maximum.
                ModuleLocator.Get<CollectionManager>().TrackBattleEvent(boss.Unit.Controller.Data.Rank,
                    hero.Rank, heroCmp.Current == heroCmp.Max, false, false);
            }

            // drop
            mapArea = m_MapSystem.CurrentUnit;
            // Chapter drops are placed at the boss position.
            if (mapArea != null && mapArea.DropItems != null)
                SpawnDrops(mapArea, DropSource.Chapter, boss.Unit.transform.position);

        }

        /// <summary>
        /// Ties a new creep to room formIndex and the run. With bActiveAi, the unit joins the room;
        /// in the current room it gets a direction guide and starts a fight, elsewhere it is made
        /// damage and knockback immune with its AI off. Every creep, active or not, gets the kill
        /// hook, a chance of the unit's monster modifiers, and extra abilities.
        /// </summary>
        private void ByFormIndex(UnitController unitCtrl, int formIndex, bool bActiveAi)
        {
            if (bActiveAi)
            {
                m_MapSystem.Maps.GetRoom(formIndex).AddUnit(unitCtrl);
                if (m_MapSystem.Maps.CurrentRoomIndex == formIndex)
                {
                    DirectionGuideManager.Instance.AddMonsterGuide(unitCtrl);
                }

                if (m_MapSystem.Maps.CurrentRoomIndex != formIndex)
                {
                    unitCtrl.Data.AddStatus(UnitState2.DamageImmue | UnitState2.KnockBackImmune);
                    AiBrain ai = unitCtrl.GetComponent<AiBrain>();
                    if (ai)
                    {
                        ai.enabled = false;
                    }
                }

                if (formIndex == m_MapSystem.Maps.CurrentRoomIndex)
                {
                    GameController.Instance.OnEnterFight();
                }
            }

            {
                DeathComponent dieCmp = unitCtrl.GetComponent<DeathComponent>();
                if (dieCmp)
                {
                    // Without this hook OnCreepKilled never runs for the creep, so its death gives
                    // no wave progress, stats or drops.
                    dieCmp.KilledBy += OnCreepKilled;
                }
            }

            // Range(-1,1) > 0 holds for about half the rolls. When it does, all of the unit's
            // monster modifiers go into one route_modifier ability.
            if (Random.Range(-1f, 1f) > 0f)
            {
                if (m_MapSystem.CurrentUnit != null && m_MapSystem.CurrentUnit.MonsterModifiers != null)
                {
                    Ability2 imdto = new Ability2(unitCtrl.Data, unitCtrl.Data, "route_modifier");
                    foreach (MonsterModify modify in m_MapSystem.CurrentUnit.MonsterModifiers)
                    {
                        imdto.SetProperty(modify.Type, modify.Op, modify.Value);
                    }

                    unitCtrl.GetComponent<UnitModifierCmp>().AddModifier(imdto);
                }
            }

            // When the hero has ReduceEnemyBulletSpeed, each new creep gets bullet_speed_down_30
            // from the creep ability file. A lookup exception is logged, and the creep spawns
            // without that ability.
            if (GameController.Instance.HeroEntity != null &&
                GameController.Instance.HeroEntity.HasStatus(UnitState2.ReduceEnemyBulletSpeed))
            {
                var ac = unitCtrl.GetComponent<AbilityCmp>();

                try
                {
                    string abilityId = "bullet_speed_down_30";
                    KeyValue monsterAbility = ConfigManager.Instance.GetAbilities("Creep/creep_abilities")[abilityId];
                    if (monsterAbility != null)
                    {
                        var ability = new Ability3(abilityId, monsterAbility, unitCtrl.Data, -1);
                        ac.AddAbility(ability);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString() + "," + e.StackTrace);
                }
            }

            // Every ability listed in the current unit's EnemySpawns is added. Entries whose
            // config is missing are skipped.
            if (m_MapSystem.CurrentUnit != null && m_MapSystem.CurrentUnit.EnemySpawns != null)
            {
                AbilityCmp ac = unitCtrl.GetComponent<AbilityCmp>();
                foreach (AbilityEntry onAbility in m_MapSystem.CurrentUnit.EnemySpawns)
                {
                    KeyValue monsterAbility = ConfigManager.Instance.GetAbility(onAbility.AbilityFile,
                        onAbility.Ability);
                    if (monsterAbility != null)
                    {
                        var ability = new Ability3(onAbility.Ability, monsterAbility,
                            unitCtrl.Data, -1);
                        ac.AddAbility(ability);
                    }
                }
            }
        }

        /// <summary>
        /// Handles each creep death. It records stats and collection progress first. If the creep
        /// was removed from its birth room, it then handles wave progress, chapter clear, room
        /// clear with its supply pickups, and drops, in that order.
        /// </summary>
        private void OnCreepKilled(Unit2 victim, Unit2 killer)
        {
            if (victim.Team != UnitKind.Creep)
                return;

            // Creeps owned by a hero-kind unit are ignored entirely.
            if (victim.Owner != null && victim.Owner.Kind == UnitKind2.Hero)
                return;

            UnitController oldCtrl = victim.GetController();

            Singleton<SoundManager>.Instance.PlayThrottled(9011, oldCtrl.transform.position, false);

            // True when RemoveUnit took the creep out of its birth room. Every room-level step
            // below requires it, so creeps not registered there give stats only.
            bool inCurMap = m_MapSystem.Maps.GetRoom(oldCtrl.BornMapIndex).RemoveUnit(oldCtrl);

            GameStatistics hcmp = ModuleLocator.Get<GameStatistics>();
            hcmp.IncrementStat(StatType2.CreepKilled, 1);
            hcmp.IncrementStat(StatType2.CreepKilledThisJourney, 1);
            hcmp.IncrementCreepKill(victim.Rank, 1);
            AchievementManager.Instance.TryLoad(AchievementTrigger.KillCreap, 1);

            var cdt = GameController.Instance.GameMode;
            switch (cdt)
            {
                case GameMode.Normal:
                    hcmp.IncrementStat(StatType2.NormalCreepKilled, 1);
                    break;
                case GameMode.Hard:
                    hcmp.IncrementStat(StatType2.HardCreepKilled, 1);
                    break;
                default:
                    break;
            }

            ModuleLocator.Get<CollectionManager>().IncrementCreep(victim.Rank);

            // Weapon tracking uses slot 0 of the hero's weapons.
            if (killer != null && killer.Kind == UnitKind2.Hero)
            {
                Unit2 hero = GameController.Instance.HeroEntity;
                if (hero != null)
                {
                    HeroWeaponCmp weaponCmp = hero.GetSceneComponent<HeroWeaponCmp>();
                    if (weaponCmp)
                    {
                        WeaponItem curWeapon = weaponCmp.GetWeapon(0);
                        ModuleLocator.Get<CollectionManager>().TrackUnitAction(victim.Rank, curWeapon.Id);
                    }
                }
            }

            // Wave progress reads the current room, not the creep's birth room.
            Room mapDef = m_MapSystem.Maps.CurrentRoom;
            if (inCurMap && mapDef.Timer.Kind == MapSpawnMode.Overlap)
            {
                // UnitThreshold - 1 is the wave spawned last.
                List<GridPosition> spawnCreeps = mapDef.GetSpawnList(mapDef.UnitThreshold - 1);
                if (spawnCreeps != null)
                {
                    // Fraction of the current wave still alive, counted after this kill was
                    // removed. With a wave of 8 and a Timer.Amount of 0.25, the next wave comes
                    // when 2 or fewer remain.
                    if (((float)mapDef.UnitCount / (float)spawnCreeps.Count) <= mapDef.Timer.Amount)
                    {
                        if (mapDef.Kind == MapCellType.Normal)
                        {
                            var map = StatTracker.Instance.ClearMonstersMessage;
                            Dictionary<string, object> param = new Dictionary<string, object>();
                            param.Add("user_id", PlayerProfile.Instance.DeviceId);
                            param.Add("hero_id", GameController.Instance.HeroEntity.Rank);
                            param.Add("monsters_order_id", mapDef.Names[mapDef.UnitThreshold - 1]);
                            param.Add("take_damage", StatTracker.Instance.Total);
                            Umeng.AnalyticsTracker.TrackEvent(map, param);
                            // Damage totals are reset after each cleared wave is reported.
                            StatTracker.Instance.Reset();
                        }

                        SpawnCreeps(m_MapSystem.Maps.CurrentRoomIndex);
                    }
                }
            }

            MapDefinition mapArea = m_MapSystem.CurrentUnit;
            // Chapter drops come first, then the room-clear block, then the per-monster roll. A
            // last kill can therefore produce three drops.
            if (inCurMap && m_MapSystem.IsClearCurChapterMonster())
            {
                Debug.LogWarning("过关！");

                if (mapArea != null && mapArea.DropItems != null)
                    SpawnDrops(mapArea, DropSource.Chapter, oldCtrl.transform.position);

                GameController.Instance.OnClearChapterEvent(m_MapSystem.ChapterIndex, m_MapSystem.RegionIndex);
            }
            if (inCurMap && m_MapSystem.CanOpenCurrentMapDoors())
            {
                OnClearCreep();
                GameController.Instance.OnClearMap();
                GameController.Instance.OnExitFight();
                Debug.Log("awardchest!");
                // hasLayAwardChest limits the supply reward to once. It is set before the pickups
                // are created.
                if (!m_MapSystem.hasLayAwardChest)
                {
                    m_MapSystem.hasLayAwardChest = true;
                    Debug.Log("awardchest! real");
                    MapItemMark[] mk = mapDef.Tilemap.GetComponentsInChildren<MapItemMark>();
                    // Only SupplyPoint marks in the room's tilemap are used. With more than two
                    // marks, only the first two get pickups.
                    mk = Array.FindAll(mk, mark => mark.Type == MapItemMark.MarkType.SupplyPoint);
                    if (mk.Length > 0)
                    {
                        // Daily-challenge routes draw item pairs from the daily pool, and other
                        // routes draw from the normal pool.
                        MonsterType daType =
                            m_MapSystem.CurrentUnit.Chapter == RouteType.DailyChallengeRoute
                                ? MonsterType.DailyChallenge
                                : MonsterType.Normal;


                        List<MapSelectItemPairStruct> items = ConfigManager.Instance.MapSelect.FindItemPairs(m_MapSystem.ChapterIndex, m_MapSystem.RegionIndex, daType);
                        if (items != null && items.Count > 0)
                        {
                            // 可以把权重数据存在数组里 
                            float[] posPro = new float[items.Count];
                            for (int i = 0; i < items.Count; ++i)
                            {
                                posPro[i] = items[i].Chance;
                            }
                            int itemIndex = RandomHelper.WeightedIndex(posPro);
                            MapSelectItemPairStruct itemPair = items[itemIndex];

                            ShiningItemPickupCmp pickupCmp1 = null;
                            ShiningItemPickupCmp pickupCmp2 = null;

                            // A single mark gets only Item1Type, so no choice is enforced.
                            if (mk.Length == 1)
                            {
                                var spos1 = new[]
                                {
                                    mk[0].transform.localToWorldMatrix.MultiplyPoint3x4(mk[0].Point.center)
                                };
                                var types = new[] { itemPair.Item1Type };

                                pickupCmp1 = m_MapSystem.DropItemManager.CreateShiningPickups(spos1, types)[0];
                                pickupCmp1.Show(9053);
                            }
                            else
                            {
                                var spos2 = new []
                                {
                                    mk[0].transform.localToWorldMatrix.MultiplyPoint3x4(mk[0].Point.center),
                                    mk[1].transform.localToWorldMatrix.MultiplyPoint3x4(mk[1].Point.center)
                                };
                                var types2 = new[] {itemPair.Item1Type, itemPair.Item2Type};

                                List<ShiningItemPickupCmp> pickups = m_MapSystem.DropItemManager.CreateShiningPickups(spos2, types2);
                                pickupCmp1 = pickups[0];
                                pickupCmp1.Show(9053);
                                pickupCmp2 = pickups[1];
                                // The second pickup appears 0.5 seconds later. pickupCmp2 is a
                                // captured local, so if the handler below has already nulled it,
                                // the delayed Show does not run.
                                pickupCmp2.gameObject.SetActive(false);

                                StartCoroutine(WaitThenInvoke(0.5f, () =>
                                {
                                    if (pickupCmp2)
                                    {
                                        pickupCmp2.Show(9054);
                                    }
                                }));
                            }

                            // A choice between the pickups is enforced only when both exist.
                            if (pickupCmp1 != null & pickupCmp2 != null)
                            {
                                System.Action<Unit2, DropItemCmp> c = null;
                                // Picking either pickup makes the other one disappear and unhooks
                                // this handler from it. Both locals are then nulled, so later
                                // calls do nothing.
                                c = (picker, picked) =>
                                {
                                    if (pickupCmp1 != null && pickupCmp2 != null)
                                    {
                                        if (picked.gameObject == pickupCmp1.gameObject)
                                        {
                                            pickupCmp2.Picked -= c;
                                            pickupCmp2.Disappear();
                                        }
                                        else
                                        {
                                            pickupCmp1.Picked -= c;
                                            pickupCmp1.Disappear();
                                        }

                                        pickupCmp1 = null;
                                        pickupCmp2 = null;
                                    }
                                };
                                pickupCmp1.Picked += c;
                                pickupCmp2.Picked += c;
                            }
                        }
                    }
                }

                // Map drops are placed at the position of the last creep killed.
                if (mapArea != null && mapArea.DropItems != null)
                    SpawnDrops(mapArea, DropSource.Map, oldCtrl.transform.position);
            }

            // Every kill counted in a room rolls a monster drop.
            if (inCurMap && mapArea != null && mapArea.DropItems != null)
                SpawnDrops(mapArea, DropSource.Monster, oldCtrl.transform.position);

        }

        /// <summary>
        /// Picks one DropItems entry whose DropFrom matches source, weighted by DropChance, and
        /// places it at pos. Weapons come from a chest rolled for the chapter and region. Abilities
        /// come from the ability pool, optionally limited to one weighted ability type. Other item
        /// kinds drop nothing.
        /// </summary>
        private void SpawnDrops(MapDefinition map, DropSource source, Vector3 pos)
        {
            var normalDropItems = Array.FindAll(map.DropItems, config => config.DropFrom == source);
            // Array.FindAll returns an empty array when nothing matches, and then nothing drops.
            if (normalDropItems != null && normalDropItems.Length > 0)
            {
                float[] chance = new float[normalDropItems.Length];
                for (int i = 0; i < normalDropItems.Length; ++i)
                {
                    chance[i] = normalDropItems[i].DropChance;
                }
                int index = RandomHelper.WeightedIndex(chance);
                DropItemConfig itemCfg = normalDropItems[index];
                ItemKind type = itemCfg.ItemType;

                switch (type)
                {
                    case ItemKind.Weapon:
                        Singleton<NpcChoicePool>.Instance.Refresh();
                        MapDef mapDef = new MapDef();
                        mapDef.mapId = new int[] { m_MapSystem.ChapterIndex, m_MapSystem.RegionIndex };
                        var morningType = m_MapSystem.CurChapterType(GameController.Instance.GameMode);
                        ChestResult chestJson = ConfigManager.Instance.GetChest(mapDef, null,
                            map.IsHidden);
                        ChestReward chest = ConfigManager.Instance.OpenChest(m_MapSystem.ChapterIndex, chestJson,
                            map.IsHidden);
                        // A null chest drops nothing.
                        if (chest != null)
                            m_MapSystem.DropItemManager.DropWeapon(chest.Id, 1, 3, pos);
                        break;
                    case ItemKind.Ability:
                        // Example: AbilityChances with weights 3 and 1 pick the first type about
                        // three times in four, and one ability of that type is drawn.
                        if (map.AbilityChances != null && map.AbilityChances.Length > 0)
                        {
                            int size = map.AbilityChances.Length;
                            float[] probabityArr = new float[size];
                            string[] abilityTypeArr = new string[size];
                            for (int i = 0; i < size; ++i)
                            {
                                var abilityType = map.AbilityChances[i];
                                probabityArr[i] = abilityType.Chance;
                                abilityTypeArr[i] = abilityType.AbilityType;
                            }
                            int res = RandomHelper.WeightedIndex(probabityArr);
                            var selectAbility = abilityTypeArr[res];
                            List<KeyValue> kvs = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(1, new string[] { selectAbility });
                            int playerPos = ConfigManager.Instance.GetRandomItemAbilityId(kvs[0].Key);
                            m_MapSystem.DropItemManager.DropAbility((Vector2)pos, playerPos);
                        }
                        else
                        {
                            List<KeyValue> kvs = Singleton<RandomItemAbilityPool>.Instance.DrawAbilities(1);
                            int playerPos = ConfigManager.Instance.GetRandomItemAbilityId(kvs[0].Key);
                            m_MapSystem.DropItemManager.DropAbility((Vector2)pos, playerPos);
                        }

                        break;
                }
            }
            
        }
        
        /// <summary>
        /// Creates the banner canvas only when none is live.
        /// </summary>
        public void LoadBossMessageCanvas()
        {
            if (!m_BossMessageCanvas)
            {
                m_BossMessageCanvas = Instantiate(BossMessageCanvasPrefab);
            }
        }

        /// <summary>
        /// Unity's bool check on a destroyed object is false, so a later LoadBossMessageCanvas
        /// creates a new canvas.
        /// </summary>
        public void UnloadBossMessageCanvas()
        {
            if (m_BossMessageCanvas)
            {
                Destroy(m_BossMessageCanvas);
            }
        }

        /// <summary>
        /// Raised by OnClearCreep when a room or a boss is cleared.
        /// </summary>
        public event System.Action CreepsCleared;

        public void OnClearCreep()
        {
            if (CreepsCleared != null)
                CreepsCleared();
        }

        /// <summary>
        /// BossDefeated fires from OnBossDied. HeroSpawned fires from SpawnHero when applyModifier
        /// is set. UnitSpawned fires from the core SpawnUnit and from SpawnBoss.
        /// </summary>
        public event System.Action<BossController> BossDefeated;
        public event System.Action<Unit2> HeroSpawned;
        public event System.Action<Unit2> UnitSpawned;

        #region modifier

        /// <summary>
        /// UnitState2 is tested as flags. When the change includes BetterTreasureBox, every
        /// ChestController under every chest room's tilemap is upgraded.
        /// </summary>
        private void OnHeroStateChanged(UnitState2 state)
        {
            if ((state & UnitState2.BetterTreasureBox) != 0)
            {
                foreach (Room map in m_MapSystem.Maps.RoomConfigs)
                {
                    if (map.Kind == MapCellType.Chest)
                    {
                        ChestController[] chests = map.Tilemap.GetComponentsInChildren<ChestController>();
                        foreach (ChestController cc in chests)
                        {
                            cc.Upgrade();
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a bare helper unit at pos under ThinkerHolder. It gets a controller, a modifier
        /// holder, a death component and a SimpleUnitCmp on the owner's team. If the owner has no
        /// controller, an error is logged and the object keeps its default name. Pair with
        /// InitThinker.
        /// </summary>
        public Unit2 CreateThinker(Unit2 owner, Vector2 pos)
        {
            GameObject Instance = new GameObject();
            UnitController ownerCtrl = owner.GetController();
            if (ownerCtrl)
            {
                Instance.name = ownerCtrl.name + " Thinker";
            }
            else
            {
                Debug.LogError("owner is null !");
            }
            Instance.transform.SetParent(ThinkerHolder, false);
            Instance.transform.position = pos;
            UnitController unitController = Instance.AddComponent<UnitController>();
            Instance.AddComponent<UnitModifierCmp>();
            Instance.AddComponent<DeathComponent>();
            Instance.AddComponent<SimpleUnitCmp>().SetUnit(0, owner.Team);
            return unitController.Data;
        }

        /// <summary>
        /// Gives the thinker its modifier and a lifetime. An explicit life above zero wins;
        /// otherwise the modifier's DurationSeconds if positive; otherwise 0.1 seconds. Example:
        /// life 0 with a 5-second modifier lives 5 seconds. onDestroyed is hooked to its
        /// DeathComponent.
        /// </summary>
        public void InitThinker(Unit2 thinker, Ability2 modifier, float life, System.Action<Unit2> onDestroyed)
        {
            thinker.GetSceneComponent<UnitModifierCmp>().AddModifier(modifier);
            LifeTimeCmp lt = thinker.GetOrAddSceneComponent<LifeTimeCmp>();
            if (life > 0f)
            {
                lt.Life = life;
            }
            else if (modifier.DurationSeconds > 0f)
            {
                lt.Life = modifier.DurationSeconds;
            }
            else
            {
                lt.Life = 0.1f;
            }
            lt.StartLife();
            if (onDestroyed != null)
            {
                thinker.GetSceneComponent<DeathComponent>().Destroyed += onDestroyed;
            }
        }

        /// <summary>
        /// Appends matching units to results without clearing the list. A negative radius searches
        /// the whole current room. Otherwise, units and destructibles on the two layers are found
        /// by circle overlap, keeping those whose Data is not IsActive and that pass the filter for
        /// team.
        /// </summary>
        public void FindUnitsOfArea(List<Unit2> results, Vector2 center, float radius, UnitKind team, TargetFilter filter)
        {
            if (radius < 0f)
            {
                FindUnitsInCurrentMap(results, team, filter);
                return;
            }
            int colsNum = Physics2D.OverlapCircleNonAlloc(center, radius, p_Cols,
                (1 << GameLayers.UnitLayer) | (1 << GameLayers.DestructibleLayer));
            if (colsNum == 0)
            {
                return;
            }

            for (int i = 0; i < colsNum; ++i)
            {
                UnitController unitCtrl = p_Cols[i].GetComponent<UnitController>();
                if (unitCtrl &&
                    !unitCtrl.Data.IsActive &&
                    filter.IsTargetType(team, unitCtrl.Data))
                {
                    results.Add(unitCtrl.Data);
                }
            }
            // Clears the shared buffer so colliders are not held between calls.
            Array.Clear(p_Cols, 0, p_Cols.Length);
        }

        /// <summary>
        /// Only the first matching group is searched: creeps, else the hero, else the pet.
        /// </summary>
        private void FindUnitsInCurrentMap(List<Unit2> results, UnitKind team, TargetFilter filter)
        {
            Unit2 hero = GameController.Instance.HeroEntity;
            if (filter.MatchesGroup(UnitKind2.Creep))
            {
                foreach (UnitController unit in MapSystem.Instance2.Maps.CurrentRoom.Units)
                {
                    if (!unit.Data.IsActive &&
                        filter.IsTargetType(team, unit.Data))
                    {
                        results.Add(unit.Data);
                    }
                }
            }
            else if (filter.MatchesGroup(UnitKind2.Hero))
            {
                if (!hero.IsActive &&
                    filter.IsTargetType(team, hero))
                {
                    results.Add(hero);
                }
            }
            else if (filter.MatchesGroup(UnitKind2.Pet) && !hero.IsActive)
            {
                Unit2 pet = hero.GetSceneComponent<HeroCmp>().HeroUnit;
                if (pet != null && !pet.IsActive)
                {
                    results.Add(pet);
                }
            }
        }

        public void SequenceSpawnCreeps()
        {
            // mapDef is captured now, so the remaining-wave check reads this room even if the
            // spawn happens in another room.
            Room mapDef = m_MapSystem.Maps.CurrentRoom;
            // This waits Timer.Amount seconds, spawns the next wave in the room that is current
            // when the wait ends, and reschedules itself while waves remain.
            StartCoroutine(WaitThenInvoke(mapDef.Timer.Amount, () =>
            {
                SpawnCreeps(m_MapSystem.Maps.CurrentRoomIndex);
                if (mapDef.UnitThreshold < mapDef.EnemyCount)
                {
                    SequenceSpawnCreeps();
                }
            }));

        }

        /// <summary>
        /// The coroutine runs on this component, so it stops if the component's object is disabled
        /// or destroyed before the delay ends.
        /// </summary>
        private IEnumerator WaitThenInvoke(float delay, System.Action callback)
        {
            yield return new WaitForSeconds(delay);
            callback();
        }
    }
}
