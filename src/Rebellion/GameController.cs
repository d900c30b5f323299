/*
 * Runs one gameplay scene as a singleton: it picks the start path (guide, resumed archive, new run
 * or basement), loads chapters, places the hero, reacts to room transitions, and records
 * statistics and daily-challenge timings. Chapter loads flow through LoadChapter,
 * LoadDailyChallenge or ContinueGame. Each waits for the chapter bundle and the map system, then
 * calls OnChapterReady and then PlaceHeroInCurrentRoom, in that order. Update watches the hero's
 * bounds against the other rooms once doors are open, and hands control to the map system, the
 * spawn manager and the next-chapter methods. Shared state lives in the hero reference, MapSys,
 * the static _upper/_lower chapter pair and the daily timing lists, and is announced to other
 * systems through the public events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebellion.AssetBundles;
using Promises;
using Rebellion.Abilities;
using Rebellion.Item;
using Utils;
using System.Diagnostics;
using KVLib;

namespace Rebellion
{
    /// <summary>
    /// Scene component reached through the static Instance. Awake registers it, and OnDestroy
    /// clears the registration and several event lists.
    /// </summary>
    public class GameController : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Parent of spawned creeps. ClearAllCreep expects every child to carry a UnitController
        /// and a HurtHealthCmp.
        /// </summary>
        public UnityEngine.Transform CreepHolder;

        /// <summary>
        /// Loaded from Resources on the first LoadBasement call and reused on later calls.
        /// </summary>
        private UnityEngine.GameObject BasementPrefab;
        private MapSystem MapSys;
        private UnitSpawnMgr SpawnMgr;
        public UnityEngine.GameObject GameGuideCanvasPrefab;
        private GameMode CurGameMode;
        /// <summary>
        /// Set only in OnHeroSpawned. Chapter loading, saving and most hero helpers dereference it
        /// without a null check, so a hero must have been spawned first.
        /// </summary>
        private Unit2 _Hero;
        /// <summary>
        /// Assigned from outside through HeroController; nothing in this class reads it.
        /// </summary>
        private UnitController _PickUpController;
        public static bool customAttack = true;
        public static UnityEngine.Vector2 shootDir = UnityEngine.Vector2.right;
        public static bool inAttacking = false;
        public static bool enableAttackDir = false;
        public static bool hasLockTarget = false;
        public bool doubleHeroReduceAmmoCost = false;
        /// <summary>
        /// Backs MiniMapShown. While it is true, Update tests the hero's bounds against the other
        /// rooms to detect a room change.
        /// </summary>
        private bool _CanClickMap = false;

        public bool MiniMapShown
        {
            get
            {
                return _CanClickMap;
            }
            // Setting true shows the minimap at once (argument 0). Setting false hides it with
            // argument 2. OpenCurrentMapDoors sets it true; loads and room changes set it false.
            set
            {
                _CanClickMap = value;
                if (value)
                    MiniMap.Instance.ShowMiniMap(0f);
                else
                    MiniMap.Instance.HideMiniMap(2f);
            }
        }
        /// <summary>
        /// Set at the end of Start. GotoNextChapter measures elapsed seconds from it for the time
        /// statistics.
        /// </summary>
        private DateTime JourneyStartTime;
        /// <summary>
        /// Currency baseline for the whole run, taken by InitJourneyStartSoul. JourneySoulGain
        /// subtracts it from the current currency.
        /// </summary>
        private int _StartJourneySoul;
        /// <summary>
        /// Currency baseline for the current chapter. GrantChapterSouls logs the gain against it,
        /// then moves it up to the new total.
        /// </summary>
        private int _StartChapterSoul;

        /// <summary>
        /// Example: a baseline of 120 and a currency of 175 give a gain of 55. The value goes
        /// negative if currency is spent below the baseline.
        /// </summary>
        public int JourneySoulGain
        {
            get
            {
                return (PlayerProfile.Instance.Currency - _StartJourneySoul);
            }
        }
        /// <summary>
        /// Current chapter pair, written by OnChapterReady. Update reads _upper to pick the music
        /// cue when the hero enters room 0.
        /// </summary>
        public static int _upper = 1;
        public static int _lower = 1;
        public static float speedRadius = 0.7f;
        public static float speedAdjust = 0.26f;
        /// <summary>
        /// 死亡轮数
        /// </summary>
        private int mDeadRound;
        /// <summary>
        /// 剩余生命
        /// </summary>
        private int mRemainingLife = 2;
        private UnityEngine.GameObject Basement;
        private UnityEngine.GameObject GameGuideCanvas;
        private UnityEngine.GameObject popChoose;
        /// <summary>
        /// Data of the UnitController on the scene object "/GameUnit", captured in Start and
        /// exposed as PlayerHeroEntity.
        /// </summary>
        private Unit2 _copyHero;
        /// <summary>
        /// Backs IsInFight. OnEnterFight and OnExitFight change it only when the state actually
        /// changes.
        /// </summary>
        private bool _isInFight;
        private bool showCheat;
        /// <summary>
        /// Seeded in OnChallengeSeedLoaded, so the same seed reproduces the same daily map
        /// configuration.
        /// </summary>
        public System.Random DailyChallengeRandom;
        /// <summary>
        /// Every entry is activated in Awake. A null entry would throw there.
        /// </summary>
        public UnityEngine.GameObject[] ActiveObjs;
        public LoadingUI loadingUI;
        /// <summary>
        /// Weighted ability-type pool used by GetSumAbilitys. It starts as all six types, and
        /// HandleAbilityPro replaces it with a two-item sample on the map titled "召唤之路".
        /// </summary>
        public KeyValuePair<string, float>[] SumAbilityProArr = _sumAbilityTypes;
        [UnityEngine.HideInInspector]
        private static GameController _instance = null;
        /// <summary>
        /// 死亡轮数
        /// </summary>
        public int DeathCount
        {
            get
            {
                return mDeadRound;
            }
            set
            {
                mDeadRound = value;
            }
        }
        /// <summary>
        /// 剩余生命
        /// </summary>
        public int RemainingLife
        {
            get
            {
                return mRemainingLife;
            }
            set
            {
                mRemainingLife = value;
            }
        }

        public static GameController Instance
        {
            get
            {
                return _instance;
            }
        }
        public GameMode GameMode
        {
            get
            {
                return CurGameMode;
            }
            set
            {
                CurGameMode = value;
            }
        }
        public Unit2 HeroEntity
        {
            get
            {
                return _Hero;
            }
        }
        /// <summary>
        /// The character that the player plays, with the hero's id (Unit2.Rank) as its rid.
        /// </summary>
        public PlayerCharacter MVP_PlayerCharacter
        {
            // Builds a new PlayerCharacter on every read, so changes to it are not kept. Throws if
            // no hero has been spawned yet.
            get
            {
                return new PlayerCharacter { rid = _Hero.Rank };
            }
        }
        public Unit2 PlayerHeroEntity
        {
            get
            {
                return _copyHero;
            }
        }
        public UnitController HeroController
        {
            get
            {
                return _PickUpController;
            }
            set
            {
                _PickUpController = value;
            }
        }

        public bool SkipCameraPan { get; set; }

        public bool LockMapDoors { get; set; }

        /// <summary>
        /// Entering or leaving fight toggles the "unfightspeed" movement bonus. This happens only
        /// while a hero exists and its IsActive flag is false.
        /// </summary>
        public bool IsInFight
        {
            get
            {
                return _isInFight;
            }
            private set
            {
                _isInFight = value;
                // Leaving a fight adds the bonus and entering one removes it. The setter relies on
                // OnEnterFight and OnExitFight to avoid adding the bonus twice.
                if (_Hero != null && !_Hero.IsActive)
                {
                    if (_isInFight)
                        RemoveUnfightSpeed(_Hero);
                    else
                        AddUnfightSpeed(_Hero);
                }
            }
        }

        public ChallengeModifiers DailyChallenge { get; private set; }

        /// <summary>
        /// Time.time captured right after the FightTimeRecorded event fires, so handlers of that
        /// event still see the previous value.
        /// </summary>
        public float LastFightEndTime { get; private set; }

        public float DailyFinishTime { get; private set; }

        public float MapEnterTime { get; private set; }

        /// <summary>
        /// Per-room clear durations in whole seconds for the current daily run, appended by
        /// OnClearMap.
        /// </summary>
        public List<uint> DailyClearTimes { get; private set; }

        /// <summary>
        /// One entry per counted daily room, appended as 0 by OnEnterMap.
        /// RecoredDailyChallengeHeroReducedHealth then adds damage into the last entry, so each
        /// entry holds damage taken rather than a time.
        /// </summary>
        public List<uint> DailyEnterTimes { get; private set; }

        public event Action RewardShown;

        public event Action<int, int> ChapterLoading;
        public event Action<int, int> ChapterEntered;
        public event Action MapEntered;
        public event Action MapCleared;
        public event Action BossMapEntered;
        public event Action<int, int> ChapterCleared;
        public event Action<int, int> ChapterLoaded;
        public event Action FightEntered;
        public event Action FightExited;
        public event Action BossChapterCleared;
        public event Action DailyChallengeStarted;
        public event Action FightTimeRecorded;
        public event Action DailyChallengeFinished;
        public event Action ExitRequested;
        public event Action ChapterReset;

        /// <summary>
        /// Both baselines start from the same currency, so chapter and journey gains begin at zero.
        /// </summary>
        public void InitJourneyStartSoul()
        {
            _StartChapterSoul = _StartJourneySoul = PlayerProfile.Instance.Currency;
        }

        /// <summary>
        /// Runs before Start. It registers the singleton and copies the mode chosen in GameManager
        /// before any chapter logic reads GameMode.
        /// </summary>
        private void Awake()
        {
            _instance = this;
            CurGameMode = GameManager.Instance.Mode;
            // Starts the analytics tracker and signs in with the device id, so later StartLevel
            // and TrackEvent calls are attributed to this device.
            Umeng.AnalyticsTracker.Start("YOUR_UMENG_APP_KEY", "Android");
            Umeng.LevelTracker.SignIn(PlayerProfile.Instance.DeviceId);
            for (int i = 0; i < ActiveObjs.Length; i++)
            {
                ActiveObjs[i].SetActive(true);
            }
        }

        /// <summary>
        /// Deactivates any daily challenge modifiers so they do not outlive the scene, then drops
        /// the singleton and detaches some event subscribers.
        /// </summary>
        private void OnDestroy()
        {
            if (this.DailyChallenge != null)
            {
                this.DailyChallenge.DeactivateChallenges();
            }
            _instance = null;
            RewardShown = null;
            ChapterLoading = null;
            ChapterEntered = null;
            MapEntered = null;
            MapCleared = null;
            ChapterCleared = null;
        }

        /// <summary>
        /// Wires the singletons, then chooses exactly one start path. Subscribing to HeroSpawned
        /// before any path runs matters because _Hero is assigned only in OnHeroSpawned, and the
        /// new-game and continue paths use it soon after spawning.
        /// </summary>
        private void Start()
        {
            UnityEngine.Application.targetFrameRate = 60;
            // Throws if the "/GameUnit" object or its UnitController is missing from the scene.
            _copyHero = UnityEngine.GameObject.Find("/GameUnit").GetComponent<UnitController>().Data;
            MapSys = MapSystem.Instance2;
            MapSys.LoadMapSystemConfig("chaptertest");
            // Bullets spawned later are parented under the scene's "/Bullets" object.
            Singleton<UnitSpawnRoot>.Instance.SetRoot(UnityEngine.GameObject.Find("/Bullets").transform);
            // The seed arrives through a callback, so DailyChallenge and DailyChallengeRandom stay
            // null until OnChallengeSeedLoaded runs.
            ModuleLocator.Get<ChallengeClient>().LoadSeed(new System.Action<int, int[]>(this.OnChallengeSeedLoaded));
            SpawnMgr = UnitSpawnMgr.Instance;
            SpawnMgr.HeroSpawned += new System.Action<Unit2>(this.OnHeroSpawned);
            SpawnMgr.CreepsCleared += new System.Action(this.OnCreepsCleared);
            // A player with no first-achievement progress gets the guide. Any existing guide
            // canvas is unloaded before a fresh one is instantiated.
            if (!ModuleLocator.Get<PlayerData>().HasFirstAchievementProgress())
            {
                UnloadGameGuideCanvas();
                LoadGameGuideCanvas();
                LoadGuide();
            }
            else
            {
                GameSessionManager sessionManager = ModuleLocator.Get<GameSessionManager>();
                // Priority order: a used archive resumes the saved run; otherwise a busy session
                // starts a new run; otherwise the basement loads.
                if (sessionManager.IsArchiveUsed)
                {
                    this.ContinueGame();
                }
                else if (sessionManager.IsSessionBusy)
                {
                    // Cleared before starting, so the busy flag is consumed by this one new game.
                    sessionManager.IsSessionBusy = false;
                    this.StartNewGame();
                }
                else
                {
                    this.LoadBasement();
                }
            }

            // The journey clock starts here on every path, including the basement and the guide.
            JourneyStartTime = DateTime.Now;
            Singleton<SoundManager>.Instance.StartTweenLoop();
        }

        /// <summary>
        /// 加入主城，如果多个方法都需要调用后的动作，请自行封装，比如OnEnterMap等
        /// </summary>
        public void LoadBasement()
        {
            // Resources.Load is done once, and the cached prefab is reused on later basement
            // loads.
            if (BasementPrefab == null)
                BasementPrefab = UnityEngine.Resources.Load("Prefab/Basement") as UnityEngine.GameObject;
            Basement = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(BasementPrefab);

            // Returning to the basement resets per-run state: saved collections, the resume
            // counter that ContinueGame increments, and the appeared routes and tarots.
            GameManager.Instance.GetGameSave().ClearCollections();
            UnityEngine.PlayerPrefs.SetInt(GameConfig.EncodedValue6, 0);
            UnityEngine.PlayerPrefs.Save();
            MapSys.ClearAppearRoutes();
            MapSys.ClearAppearTarots();
        }

        /// <summary>
        /// Destroys only the instance made by the last LoadBasement. Earlier instances, if any, are
        /// not tracked.
        /// </summary>
        public void DestoryBasement()
        {
            UnityEngine.Object.Destroy(Basement);
        }

        /// <summary>
        /// Shared finishing step for every chapter load. It runs after the map is built and before
        /// the hero is placed. It decides creeps, enters the first map, raises ChapterEntered,
        /// opens doors if allowed, spawns neighbouring creeps and resets the minimap and UI.
        /// </summary>
        private void OnChapterReady(int chapterUpper, int chapterLower)
        {
            // The chapter type is read before creep decisions, because only normal chapters, and
            // boss chapters in Daily mode, have all creeps decided up front.
            ChapterType curChapterType = MapSys.CurChapterType(Instance.GameMode);
            GameController._upper = chapterUpper;
            GameController._lower = chapterLower;
            if (curChapterType == ChapterType.Normal)
                SpawnMgr.DecideAllCreeps();
            else if (curChapterType == ChapterType.Boss && Instance.GameMode == GameMode.Daily)
            {
                SpawnMgr.DecideAllCreeps();
            }

            // StartEnterMap must run before OnEnterChapter and before door opening, since both
            // read the map system's current room.
            MapSys.StartEnterMap();

            OnEnterChapter(chapterUpper, chapterLower);

            // The first region of each chapter counts a visit. The stat is found by offset:
            // chapterUpper 3 selects NormalRoadChapterUpper1 + 2. This relies on the per-chapter
            // stats being consecutive enum values.
            if (chapterLower == 1)
            {
                if (CurGameMode == GameMode.Normal)
                    ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.NormalRoadChapterUpper1 + chapterUpper - 1, 1);
                else if (CurGameMode == GameMode.Hard)
                    ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.HardRoadChapterUpper1 + chapterUpper - 1, 1);
            }
            // Doors open on arrival only if the map system allows it, the room is visible and this
            // is not the guide chapter. Otherwise they wait for OnCreepsCleared.
            if (MapSys.CanOpenCurrentMapDoors() &&
                MapSys.Maps.CurrentRoom.IsMapVisible &&
                !MapSys.IsGuideChapter())
            {
                this.OpenCurrentMapDoors();
            }
            // Spawns creeps for the rooms next to the current one.
            SpawnMgr.SpawnCreepsInCurMapContactMaps();

            MiniMap.Instance.InitMiniMap();
            MiniMap.Instance.InitMapsMark(MapSys.Maps);
            DirectionGuideManager.Instance.ClearGuides();
            // The chapter info banner appears one second after the chapter is ready.
            StartCoroutine(WaitThenInvoke(1.0f, () => ChapterInfoUI.Instance.ShowChapterInfo()));
            // Unloads assets freed by the previous chapter and forces a garbage collection while
            // the load is still hiding gameplay.
            UnityEngine.Resources.UnloadUnusedAssets();
            GC.Collect();

            // The hero's primary ability starts each chapter with no cooldown. This needs a
            // spawned hero with an AbilityCmp.
            HeroEntity.GetSceneComponent<AbilityCmp>().PrimaryAbility.ResetCooldown();
        }

        /// <summary>
        /// Moves the hero and its pet into the current room, then returns input and camera control.
        /// It must run after the map is loaded, because it reads CurrentRoom and the grid.
        /// </summary>
        private void PlaceHeroInCurrentRoom(Unit2 hero)
        {
            // The hero stays hidden while it is moved, so the jump to the new position is not
            // seen.
            hero.GetController().SetVisible(false);
            // The pet's AI was disabled when the load began and is re-enabled here.
            HeroCmp heroCmp = hero.GetSceneComponent<HeroCmp>();
            if (heroCmp.HeroUnit != null)
                heroCmp.HeroUnit.GetSceneComponent<AiBrain>().enabled = true;
            Room nextMapData = MapSys.Maps.CurrentRoom;
            // In a passage room the hero is placed at the centre of the area of the room behind
            // the first door (Left first) whose SourceMapId is set. If no door matches, the
            // position is left unchanged.
            if (nextMapData.Kind == MapCellType.Hori_Pass
                || nextMapData.Kind == MapCellType.Vert_Pass)
            {
                Direction2 direction;
                for (direction = Direction2.Left; direction < Direction2.End; ++direction)
                {
                    if (nextMapData.GetDoor(direction).SourceMapId != -1)
                    {
                        heroCmp.transform.position = MapSys.Maps.GetRoomObject(nextMapData.GetDoorTarget(direction)).AreaRect.center;
                        break;
                    }
                }
            }
            else
            {
                // In other rooms the hero goes to the free grid cell nearest to the room's world
                // centre.
                heroCmp.transform.position = MapSys.Maps.Grid.FindNearestSpaceFromWorld(
                    nextMapData.WorldBounds.center, null, 0).Value;
            }

            // Input is re-enabled and reset to idle, which ends any move that was going on before
            // the load.
            heroCmp.Controller.SetVisible(true);
            heroCmp.GetComponent<InputCmp>().EnableInput = true;
            heroCmp.GetComponent<InputCmp>().Idle();
            // The pet is snapped onto the hero's new position.
            if (heroCmp.HeroUnit != null)
                heroCmp.HeroUnit.GetController().transform.position = heroCmp.transform.position;
            // The camera follows the hero's look-at point and jumps there at once instead of
            // panning.
            CameraController.Instance.FollowTarget = heroCmp.CameraLookAt;
            CameraController.Instance.LookAt(heroCmp.CameraLookAt.position);
        }
        public void StartDailyChallenge()
        {
        }

        /// <summary>
        /// Loads one daily-challenge chapter after a 0.5 second delay. The returned promise
        /// resolves with the map system's loaded flag, whether or not loading succeeded. With
        /// resetProgress true, it also starts a fresh daily run.
        /// </summary>
        public IPromise<bool> LoadDailyChallenge(int chapterUpper, int chapterLower, Direction2 entryDirection, int doorIndex, bool resetProgress = false)
        {
            Promise2<bool> promise = new Promise2<bool>();

            // Hiding the minimap also stops Update's room-transition checks during the load.
            MiniMapShown = false;
            HeroCmp heroCmp = _Hero.GetSceneComponent<HeroCmp>();
            if (heroCmp.HeroUnit != null)
                heroCmp.HeroUnit.GetSceneComponent<AiBrain>().enabled = false;
            // The load is delayed half a second by a coroutine. WaitForSeconds uses scaled time,
            // so it does not advance while the game is paused.
            StartCoroutine(WaitThenInvoke(0.5f, () =>
            {
                // Reuses the shared GameManager stopwatch, so only the most recent load time is
                // logged.
                Stopwatch watch = GameManager.Instance.Timer;
                watch.Reset();
                watch.Start();
                // A fresh run resets door and camera flags, announces the start and replaces both
                // timing lists. Later rooms append to these lists, so they must exist before
                // OnEnterMap runs in Daily mode.
                if (resetProgress)
                {
                    LockMapDoors = false;
                    SkipCameraPan = false;
                    RaiseDailyChallengeStarted();
                    DailyClearTimes = new List<uint>();
                    DailyEnterTimes = new List<uint>();
                }
                // ChapterLoaded fires before the bundle request, not after the map is built.
                if (ChapterLoaded != null)
                {
                    ChapterLoaded(chapterUpper, chapterLower);
                }
                AssetBundleManager.LoadBundleWithDependencies("chapter_" + chapterUpper, false).Done((UnityEngine.AssetBundle bundle) =>
                {
                    MapSys.LoadDailyChallengeMap(chapterUpper, chapterLower, entryDirection, doorIndex).Then(loaded =>
                   {
                       // Nothing below runs on a failed load, but the promise is still resolved,
                       // with false.
                       if (loaded)
                       {
                           // A new daily run places one basement chest, whose only item request is
                           // a weapon with probability 1, at the centre of room 0, and clears the
                           // drop slots.
                           if (resetProgress)
                           {
                               ChestController chestCtrl = ConfigManager.Instance.GetChestObject(new ChestResult(ChestType.basement, 1,
                               new ChestItemRequest[] { new ChestItemRequest() {
                               Kind = Rebellion.Item.ItemKind.Weapon,
                               Probability = 1f,
                               } }));

                               chestCtrl.transform.parent = MapSys.MapParent.transform;
                               chestCtrl.transform.position = MapSys.Maps.GetRoom(0).WorldBounds.center;
                               MapSys.DropItemManager.ResetSlots();
                           }
                           GameUI.Instance.ChangeShowGoldAndSoul(true);

                           // Recording the fight time at the start of a run sets LastFightEndTime
                           // to the moment the chapter finished loading.
                           if (resetProgress)
                           {
                               this.RaiseFightTimeRecorded();
                           }
                           this.OnChapterReady(chapterUpper, chapterLower);
                           this.PlaceHeroInCurrentRoom(this._Hero);

                           watch.Stop();
                           UnityEngine.Debug.Log("=========>Loading chapter complete" + watch.ElapsedMilliseconds);
                       }
                       // Resolved inside the map callback, so callers continue only after the map
                       // system has answered.
                       promise.Resolve(loaded);
                   });
                });
            }));
            return promise;
        }

        /// <summary>
        /// Moves a daily run on to the chapter that ChapterNext reports. When ChapterNext returns
        /// false, the daily run is over and only a log line is written.
        /// </summary>
        public void GotoNextDailyChapter(Direction2 entryDirection, int doorIndex)
        {
            int nextchapteru;
            int nextchapterl;
            if (MapSys.ChapterNext(MapSys.ChapterIndex, MapSys.RegionIndex, Instance.GameMode, out nextchapteru, out nextchapterl))
            {
                this.LoadDailyChallenge(nextchapteru, nextchapterl, entryDirection, doorIndex);
                // Pending creep collection entries are submitted right after the next load is
                // requested, without waiting for it to finish.
                ModuleLocator.Get<CollectionManager>().SubmitPendingCreeps();
            }
            else
            {
                UnityEngine.Debug.Log("每日挑战 完成！");
            }
        }

        /// <summary>
        /// Normal and hard chapter load. ChapterLoading fires at once. After the delay,
        /// ChapterLoaded fires, the bundle and tileset load, the map is built, then the chapter is
        /// readied, the hero placed and the game saved.
        /// </summary>
        public void LoadChapter(int chapterUpper, int chapterLower, Direction2 entryDirection, int doorIndex)
        {
            MiniMapShown = false;
            // Subscribers hear ChapterLoading before the 0.5 second wait, so they can show a
            // loading screen in time.
            if (ChapterLoading != null)
            {
                ChapterLoading(chapterUpper, chapterLower);
            }
            HeroCmp heroCmp = _Hero.GetSceneComponent<HeroCmp>();
            if (heroCmp.HeroUnit != null)
                heroCmp.HeroUnit.GetSceneComponent<AiBrain>().enabled = false;

            // Bundle load errors are only logged through the second callback, and nothing after
            // that step runs.
            StartCoroutine(WaitThenInvoke(0.5f, () =>
            {
                Stopwatch watch = GameManager.Instance.Timer;
                watch.Reset();
                watch.Start();
                if (ChapterLoaded != null)
                {
                    ChapterLoaded(chapterUpper, chapterLower);
                }
                AssetBundleManager.LoadBundleWithDependencies("chapter_" + chapterUpper, false).Done((UnityEngine.AssetBundle bundle) => {
                    // The tileset texture must be assigned after the chapter bundle is loaded,
                    // because it loads assets from that bundle.
                    ApplyChapterTileset(chapterUpper);
                    MapSys.LoadChapter(chapterUpper, chapterLower, entryDirection, doorIndex).Then(loaded =>
                    {
                        if (loaded)
                        {
                            // Chapter 1-0 is the run's starting region. It resets door and camera
                            // flags and places the starting weapon chest in room 0.
                            if (chapterUpper == 1 && chapterLower == 0)
                            {
                                LockMapDoors = false;
                                SkipCameraPan = false;
                                ChestController chestCtrl = ConfigManager.Instance.GetChestObject(new ChestResult(ChestType.basement, 1,
                                new ChestItemRequest[] { new ChestItemRequest() {
                                Kind = Rebellion.Item.ItemKind.Weapon,
                                Probability = 1f,
                                } }));

                                chestCtrl.transform.parent = MapSys.MapParent.transform;
                                chestCtrl.transform.position = MapSys.Maps.GetRoom(0).WorldBounds.center;
                                MapSys.DropItemManager.ResetSlots();
                            }
                            // The loading UI is hidden before OnChapterReady, so the chapter info
                            // banner and door opening are visible.
                            loadingUI.Hide();
                            this.OnChapterReady(chapterUpper, chapterLower);
                            this.PlaceHeroInCurrentRoom(this._Hero);

                            // The autosave covers only normal and boss chapter types outside Daily
                            // mode, after the hero is placed, so the archive holds the new
                            // chapter.
                            ChapterType curChapterType = MapSys.CurChapterType(GameMode);
                            if (GameMode != GameMode.Daily)
                            {
                                if (curChapterType == ChapterType.Normal || curChapterType == ChapterType.Boss)
                                {
                                    this.SaveGame();
                                }
                            }

                            watch.Stop();
                            UnityEngine.Debug.Log("=========>Loading chapter complete" + watch.ElapsedMilliseconds);

                            // Level tracking uses "chapter-region", for example "2-3", read from
                            // the map system after the load.
                            Umeng.LevelTracker.StartLevel(MapSys.ChapterIndex.ToString() + "-" + MapSys.RegionIndex);
                        }
                    });
                }, (Exception error) => UnityEngine.Debug.LogError(error.Message));
            }));
        }

        /// <summary>
        /// Chooses between the two chapter 1 atlas textures and keeps the choice in the archive, so
        /// a resumed run looks the same. Other chapters return immediately.
        /// </summary>
        private void ApplyChapterTileset(int chapterUpper)
        {
            if (chapterUpper != 1)
                return;
            ArchiveRecord archiveData = ModuleLocator.Get<GameSessionManager>().Archive;
            int chapter1TilesetTextureIndex = archiveData.Chapter1TilesetTextureIndex;
            // An index of 0 means no choice has been made yet for this archive.
            if (chapter1TilesetTextureIndex == 0)
            {
                // Unity's integer Random.Range excludes its upper bound, so this picks 1 or 2.
                chapter1TilesetTextureIndex = UnityEngine.Random.Range(1, 3);
                archiveData.Chapter1TilesetTextureIndex = chapter1TilesetTextureIndex;
                UnityEngine.Debug.Log("tileset texture random result:" + chapter1TilesetTextureIndex);
            }
            CreativeSpore.SuperTilemapEditor.Tileset tileset = AssetBundleManager.LoadAsset<CreativeSpore.SuperTilemapEditor.Tileset>("chapter_1/Chapter1Tileset");
            UnityEngine.Texture2D texture2D = null;
            // Index 1 maps to "scene_001" and index 2 to "scene_001-2". Any other stored value
            // leaves the atlas texture null.
            if (chapter1TilesetTextureIndex == 1)
                texture2D = AssetBundleManager.LoadAsset<UnityEngine.Texture2D>("chapter_1/scene_001");
            else if (chapter1TilesetTextureIndex == 2)
                texture2D = AssetBundleManager.LoadAsset<UnityEngine.Texture2D>("chapter_1/scene_001-2");
            tileset.AtlasTexture = texture2D;
        }

        /// <summary>
        /// Raises RewardShown if anyone is subscribed; otherwise it does nothing.
        /// </summary>
        public void ShowReward()
        {
            if (RewardShown == null)
                return;
            RewardShown();
        }

        /// <summary>
        /// Resumes a saved run from the session archive. It restores death count and lives, spawns
        /// the hero and any pet, loads the saved map layout, then readies the chapter and places
        /// the hero.
        /// </summary>
        private void ContinueGame()
        {
            this.InitJourneyStartSoul();
            // Counts resumes since the basement was last loaded. LoadBasement resets this counter
            // to 0, so the first resume stores 1.
            int resumeCount = UnityEngine.PlayerPrefs.GetInt(GameConfig.EncodedValue6, 0) + 1;
            UnityEngine.PlayerPrefs.SetInt(GameConfig.EncodedValue6, resumeCount);
            UnityEngine.PlayerPrefs.Save();
            ArchiveRecord archiveData = ModuleLocator.Get<GameSessionManager>().Archive;
            // As in LoadChapter, hiding the minimap also stops room-transition checks until doors
            // reopen.
            MiniMapShown = false;
            if (ChapterLoading != null)
            {
                ChapterLoading(archiveData.ChapterUpper, archiveData.ChapterLower);
            }
            HeroArchive heroArchive = archiveData.HeroArchive;
            DeathCount = heroArchive.DeadCount;
            RemainingLife = heroArchive.RemainingLife;
            // The hero is spawned only after the chapter bundle is loaded, and with no half-second
            // delay, unlike LoadChapter.
            AssetBundleManager.LoadAllBundles(new string[] { "chapter_" + archiveData.ChapterUpper }).Done((UnityEngine.AssetBundle bundle) =>
            {
                // Spawning the hero runs OnHeroSpawned, which sets _Hero before
                // PlaceHeroInCurrentRoom reads it below.
                UnitController controller = this.SpawnMgr.SpawnHero(heroArchive, UnityEngine.Vector3.zero, false);
                HeroCmp component = controller.GetComponent<HeroCmp>();
                // A saved pet is respawned at the hero and restored from its save. It is linked as
                // a summon, and it replaces HeroUnit only if HeroUnit was already set.
                if (heroArchive.Pet != null)
                {
                    UnitController petUnit = this.SpawnMgr.SpawnPet(controller.Data, heroArchive.Pet.PetId, controller.transform.position);
                    petUnit.GetComponent<PetComponent>().SetSave(heroArchive.Pet);
                    if (component.HeroUnit != null)
                        component.HeroUnit = petUnit.Data;
                    ComponentExtensions.GetOrAddComponent<SummonCmp>(controller.gameObject).SummonUnit(petUnit.Data);
                    petUnit.transform.position = controller.transform.position;
                }
                int chapterUpper = archiveData.ChapterUpper;
                int chapterLower = archiveData.ChapterLower;
                // The tileset comes from the archive's stored index, so a resumed chapter 1 keeps
                // its texture.
                this.ApplyChapterTileset(chapterUpper);
                // Uses the saved map config, routes, next route and boss index, so the resumed
                // chapter has the same layout.
                MapSys.LoadChapter(chapterUpper, chapterLower, archiveData.MapArchive.MapConfig, archiveData.MapArchive.RouteConfig,
                    archiveData.MapArchive.NextRoute, archiveData.BossIndex).Done(loaded =>
                {
                    if (loaded)
                    {
                        // Resuming into chapter 1-0 places the starting weapon chest again. The
                        // flags and drop slots are not reset, and the chest is not parented to the
                        // map.
                        if (chapterUpper == 1 && chapterLower == 0)
                        {
                            ChestController chestCtrl = ConfigManager.Instance.GetChestObject(new ChestResult(ChestType.basement, 1,
                            new ChestItemRequest[] { new ChestItemRequest() {
                            Kind = Rebellion.Item.ItemKind.Weapon,
                            Probability = 1f,
                            } }));
                            chestCtrl.transform.position = MapSys.Maps.GetRoom(0).WorldBounds.center;
                        }
                        // The same ready-then-place order as the other loaders, with level
                        // tracking and UI restored afterwards.
                        this.OnChapterReady(chapterUpper, chapterLower);
                        this.PlaceHeroInCurrentRoom(this._Hero);
                        Umeng.LevelTracker.StartLevel(MapSys.ChapterIndex.ToString() + "-" + MapSys.RegionIndex);
                        GameUI.Instance.ChangeShowGoldAndSoul(true);
                        loadingUI.Hide();
                    }
                });
            });
        }

        /// <summary>
        /// Begins a new run. It spawns the selected hero and, when allowed, its pet, then loads
        /// chapter 1-0 entering from the bottom with door index -1, and reports the hero choice to
        /// analytics.
        /// </summary>
        private void StartNewGame()
        {
            PlayerData playerData = ModuleLocator.Get<PlayerData>();
            // The hero id comes from PlayerData.ExtraCounter and is also sent as "hero_id" below.
            UnitController controller = UnitSpawnMgr.Instance.SpawnHero(playerData.ExtraCounter, UnityEngine.Vector3.zero, true);
            HeroCmp component = controller.GetComponent<HeroCmp>();
            // A pet is spawned only if IsMedalEightAwarded is true and a selected pet is found;
            // otherwise an error is logged and the run starts without one.
            if (playerData.IsMedalEightAwarded())
            {
                HeroProgress petProgress = playerData.FindSelectedPet();
                if (petProgress != null)
                {
                    UnitController unit = UnitSpawnMgr.Instance.SpawnPet(controller.Data, petProgress.HeroId, controller.transform.position);
                    component.HeroUnit = unit.Data;
                    ComponentExtensions.GetOrAddComponent<SummonCmp>(controller.gameObject).SummonUnit(unit.Data);
                }
                else
                    UnityEngine.Debug.LogError("Pet didn't unlocked ");
            }
            UnityEngine.Camera.main.GetComponent<CameraController>().FollowTarget = component.CameraLookAt;
            GameUI.Instance.gameObject.SetActive(true);
            // LoadChapter waits half a second, so the lines after it run before the chapter
            // exists.
            Instance.LoadChapter(1, 0, Direction2.Bottom, -1);
            GameUI.Instance.ChangeShowGoldAndSoul(true);
            string eventId = StatTracker.Instance.UseHeroMessage;
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes.Add("user_id", PlayerProfile.Instance.DeviceId);
            attributes.Add("hero_id", playerData.ExtraCounter);
            Umeng.AnalyticsTracker.TrackEvent(eventId, attributes);
        }

        /// <summary>
        /// Leaves the current chapter. It grants chapter souls, starts the next load, records the
        /// time statistics and starts background saves. The return value of ChapterNext is not
        /// checked.
        /// </summary>
        public void GotoNextChapter(Direction2 entryDirection, int doorIndex)
        {
            int chapterUpper;
            int chapterLower;
            MapSys.ChapterNext(MapSys.ChapterIndex, MapSys.RegionIndex, GameMode, out chapterUpper, out chapterLower);
            // Souls are granted only when leaving a region other than region 0.
            if (MapSys.RegionIndex != 0)
                GrantChapterSouls();

            LoadChapter(chapterUpper, chapterLower, entryDirection, doorIndex);
            // Seconds since JourneyStartTime, truncated. For example, 754.9 seconds become 754.
            // The value is added to total game time and offered as the shortest clear time for the
            // current mode.
            long elapsedSeconds = (long)(DateTime.Now.Subtract(JourneyStartTime).TotalSeconds);
            GameStatistics statistics = ModuleLocator.Get<GameStatistics>();
            statistics.IncrementStat(StatType2.TotalGameTime, elapsedSeconds);
            if (CurGameMode == GameMode.Normal)
                statistics.SetMinimumStat(StatType2.ShortestNormalClearanceTime, elapsedSeconds);
            else if (CurGameMode == GameMode.Hard)
                statistics.SetMinimumStat(StatType2.ShortestHardClearanceTime, elapsedSeconds);
            statistics.IncrementStat(StatType2.TotalClearanceTimes, 1);
            statistics.SaveAsync();

            // Progress is saved in the background, so the chapter load does not wait for the
            // write.
            ProgressStore totLog = ModuleLocator.Get<ProgressStore>();
            totLog.StartBackgroundSave();

            ModuleLocator.Get<CollectionManager>().SubmitPendingCreeps();
        }

        /// <summary>
        /// Rolls souls for the current chapter, scaled by the hero's HundredBaseStat value as a
        /// percentage, and adds them to the saved currency.
        /// </summary>
        private void GrantChapterSouls()
        {
            var player = _Hero.GetOrAddComponent<HundredBaseStat>();
            // Example: a roll of 40 with a stat value of 150 gives (int)(40 * 1.5) = 60. Fractions
            // are truncated.
            int add = (int)(ConfigManager.Instance.Souls.RollSoul(MapSys.ChapterIndex)
                * (player.Value / 100.0f));
            PlayerProfile.Instance.Currency += add;
            PlayerProfile.Instance.Save();
            // The logged amount is all currency gained since the chapter began, including this
            // grant.
            UnityEngine.Debug.Log("获得：" + (PlayerProfile.Instance.Currency - _StartChapterSoul) + "点灵魂");
            PlayerProfile.Instance.UnlockPetsForCost(MapSys.ChapterIndex, MapSys.RegionIndex);

            // The baseline moves up so the next chapter's gain starts from zero.
            _StartChapterSoul = PlayerProfile.Instance.Currency;
        }

        /// <summary>
        /// Each frame, while doors are open, detects the hero stepping into another room and runs
        /// the room-entry logic. It also toggles the exit popup on Escape.
        /// </summary>
        private void Update()
        {
            // Only runs while MiniMapShown is true, which OpenCurrentMapDoors sets after the doors
            // open. Throws if no hero has been spawned yet.
            if (MiniMapShown && !_Hero.IsActive)
            {
                // The hero's rect is built from its model's root bounds, taking only x and y.
                UnityEngine.Bounds bounds = _Hero.GetSceneComponent<ModelCmp>().RootBounds;
                UnityEngine.Rect heroRect = new UnityEngine.Rect(bounds.min, bounds.size);
                MapLayout maps = this.MapSys.Maps;
                // The first room in index order, other than the current one, that reports the
                // hero's rect as free becomes the new room. The break at the end stops the search
                // after one transition per frame.
                for (int index = 0; index < maps.RoomCount; ++index)
                {
                    Room map = maps.GetRoom(index);
                    if (index != maps.CurrentRoomIndex && map.IsAreaFree(heroRect))
                    {
                        // Setting this false stops further checks until the new room's doors open
                        // again.
                        this.MiniMapShown = false;
                        if (!this.MapSys.Maps.GetRoom(index).IsBlocked)
                            ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.EnteredRoom, 1L);
                        Room heroRoom = maps.CurrentRoom;
                        DirectionGuideManager manager = DirectionGuideManager.Instance;
                        // Door guides on the neighbours of the old room are removed before the
                        // room changes. After EnterMap, CurrentRoom points at the new room.
                        for (Direction2 direction = Direction2.Left; direction < Direction2.End; ++direction)
                        {
                            int door = heroRoom.GetDoor(direction).TargetMapId;
                            if (door != -1)
                                manager.RemoveDoorGuide(maps.GetRoom(door).GetDoor(ExitPoint.Opposite(direction)));
                        }
                        // After EnterMap, heroRoom is read again, so the code below works on the
                        // new room.
                        this.MapSys.EnterMap(index);
                        heroRoom = maps.CurrentRoom;
                        // Outside the guide chapter the doors close behind the hero.
                        // OnMapDoorsClosed may reopen them at once if the room allows it.
                        if (!this.MapSys.IsGuideChapter())
                            this.MapSys.CloseCurrentMapDoors().Then(new System.Action(this.OnMapDoorsClosed));
                        // Rooms with interval timers spawn their creeps in sequence.
                        if (heroRoom.Timer.Kind == MapSpawnMode.Interval)
                            this.SpawnMgr.SequenceSpawnCreeps();
                        // The pet is snapped to the hero so it enters the room too.
                        HeroCmp component = this._Hero.GetSceneComponent<HeroCmp>();
                        if (component.HeroUnit != null)
                            component.HeroUnit.GetController().transform.position = component.transform.position;

                        // The room kind decides the entry action: normal rooms activate their
                        // units, boss rooms spawn the boss, and passage rooms next to a
                        // destination start the next chapter.
                        switch (heroRoom.Kind)
                        {
                            // Units are made vulnerable again (damage and knockback immunity
                            // cleared), their AI is switched on, and a direction guide is added
                            // for each.
                            case MapCellType.Normal:
                                if (!this.MapSys.IsGuideChapter())
                                {
                                    foreach (UnitController unitController in heroRoom.Units)
                                    {
                                        unitController.ResetState(UnitState2.DamageImmue | UnitState2.KnockBackImmune);
                                        unitController.GetComponent<AiBrain>().enabled = true;
                                        DirectionGuideManager.Instance.AddMonsterGuide(unitController);
                                    }
                                }
                                break;
                            case MapCellType.Boss:
                                this.SpawnMgr.SpawnBoss();
                                break;
                            // Only the first door leading to a Destination room triggers a chapter
                            // change. Hero input and movement stop first, so the hero cannot walk
                            // on during the load.
                            case MapCellType.Hori_Pass:
                                for (Direction2 direction = Direction2.Left; direction < Direction2.End; ++direction)
                                {
                                    if (heroRoom.GetDoor(direction).TargetMapId != -1)
                                    {
                                        int nextMapIndex = heroRoom.GetDoor(direction).TargetMapId;
                                        if (nextMapIndex != -1 && maps.GetRoom(nextMapIndex).Kind == MapCellType.Destination)
                                        {
                                            UnitController targetController = this._Hero.GetSceneComponent<UnitController>();
                                            targetController.GetComponent<InputCmp>().EnableInput = false;
                                            targetController.GetComponent<MovementCmp>().StopMove();
                                            if (this.GameMode == GameMode.Daily)
                                                this.GotoNextDailyChapter(direction, this.MapSys.Maps.CurrentRoomIndex);
                                            else
                                                this.GotoNextChapter(direction, this.MapSys.Maps.CurrentRoomIndex);
                                            // Leaves only the direction loop; the rest of the
                                            // room-entry code still runs.
                                            break;
                                        }
                                    }
                                }
                                break;
                            // Same as the horizontal passage case, with the door target read once
                            // per direction.
                            case MapCellType.Vert_Pass:
                                for (Direction2 direction = Direction2.Left; direction < Direction2.End; ++direction)
                                {
                                    int nextMapIndex = heroRoom.GetDoor(direction).TargetMapId;
                                    if (nextMapIndex != -1 && maps.GetRoom(nextMapIndex).Kind == MapCellType.Destination)
                                    {
                                        UnitController targetController = this._Hero.GetSceneComponent<UnitController>();
                                        targetController.GetComponent<InputCmp>().EnableInput = false;
                                        targetController.GetComponent<MovementCmp>().StopMove();
                                        if (this.GameMode == GameMode.Daily)
                                            this.GotoNextDailyChapter(direction, this.MapSys.Maps.CurrentRoomIndex);
                                        else
                                            this.GotoNextChapter(direction, this.MapSys.Maps.CurrentRoomIndex);
                                        break;
                                    }
                                }
                                break;
                        }
                        // Creeps for the rooms next to the new current room are spawned after the
                        // entry actions.
                        this.SpawnMgr.SpawnCreepsInCurMapContactMaps();
                        // Entering room 0 restarts the music cue for the chapter in _upper. Boss
                        // chapters and other chapters pass opposite boolean flags.
                        if (index == 0)
                        {
                            if (this.MapSys.CurChapterType(this.GameMode) == ChapterType.Boss)
                            {
                                Singleton<SoundManager>.Instance.PlayMusicCue(0, GameController._upper, false, true);
                            }
                            else
                            {
                                Singleton<SoundManager>.Instance.PlayMusicCue(0, GameController._upper, true, false);
                            }
                        }
                        break;
                    }
                }
            }
            // Escape opens the exit popup, or closes it and unpauses if one is open.
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
            {
                if (this.popChoose == null)
                    this.PopExitChoose();
                else
                {
                    // After Destroy, Unity's overloaded equality reports popChoose as null, so the
                    // next Escape opens a new popup.
                    UnityEngine.Object.Destroy(this.popChoose);
                    UnityEngine.Time.timeScale = 1f;
                }
            }
        }

        /// <summary>
        /// Pauses the game by setting timeScale to 0 and shows a localized quit prompt. Both
        /// buttons restore timeScale to 1, and OK then quits the application.
        /// </summary>
        public void PopExitChoose()
        {
            UnityEngine.Time.timeScale = 0.0f;
            Popup popup = Popup.Create(LocalizationManager.Translate("quit_game_ask"), null, 0);
            popup.AddAction(LocalizationManager.Translate("button_ok"), () =>
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                UnityEngine.Time.timeScale = 1f;
                UnityEngine.Application.Quit();
            });
            popup.AddAction(LocalizationManager.Translate("button_cancel"), () => UnityEngine.Time.timeScale = 1f);
            this.popChoose = popup.gameObject;
        }

        /// <summary>
        /// Runs the callback after delaySeconds of scaled time; used for the load delays and the
        /// delayed UI steps.
        /// </summary>
        private IEnumerator WaitThenInvoke(float delaySeconds, System.Action callback)
        {
            yield return new UnityEngine.WaitForSeconds(delaySeconds);
            callback();
        }

        /// <summary>
        /// Saves the profile and PlayerPrefs, then writes the current chapter, region, stage, mode,
        /// hero and map layout into the session archive and saves it. Any exception is logged and
        /// not rethrown.
        /// </summary>
        public void SaveGame()
        {
            try
            {
                HeroCmp component = this._Hero.GetSceneComponent<HeroCmp>();
                PlayerProfile.Instance.Save();
                UnityEngine.PlayerPrefs.Save();
                GameSessionManager sessionManager = ModuleLocator.Get<GameSessionManager>();
                ArchiveRecord archiveData = sessionManager.Archive;
                archiveData.ChapterUpper = this.MapSys.ChapterIndex;
                archiveData.ChapterLower = this.MapSys.RegionIndex;
                archiveData.BossIndex = this.MapSys.StageIndex;
                // Only Hard is stored as 1. Normal and Daily are both stored as 0.
                archiveData.GameMode = this.GameMode == GameMode.Hard ? 1 : 0;
                archiveData.HeroArchive = component.GetArchive();
                archiveData.MapArchive = new MapArchive();
                archiveData.MapArchive.SetMapConfig(this.MapSys.ToMapConfigData());
                archiveData.MapArchive.SetRouteConfig(this.MapSys.ToRouteConfigArchive());
                archiveData.MapArchive.SetNextRoute(this.MapSys.ToNextRouteArchive());
                sessionManager.SaveArchive();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("Save game failed " + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds direction guides toward enterable neighbours, asks the map system to open the
        /// current room's doors, then turns on room-transition detection. The returned promise
        /// resolves after the doors have opened.
        /// </summary>
        public IPromise2 OpenCurrentMapDoors()
        {
            Promise completion = new Promise();

            DirectionGuideManager directionGuide = DirectionGuideManager.Instance;
            Room nextMapData = MapSys.Maps.CurrentRoom;
            // Only doors with a SourceMapId set are considered, and only neighbours that allow
            // entry get a guide.
            for (Direction2 j = Direction2.Left; j != Direction2.End; ++j)
            {
                ExitPoint doorData = nextMapData.GetDoor(j);
                if (doorData.SourceMapId != -1)
                {
                    Room mapData = MapSys.Maps.GetRoom(doorData.SourceMapId);
                    if (mapData.IsEntryAllowed())
                    {
                        // A non-passage neighbour gets the guide on its own door facing back
                        // toward this room. A passage neighbour gets one on this room's door,
                        // unless this room is also a passage, in which case no guide is added.
                        if (mapData.Kind != MapCellType.Hori_Pass &&
                            mapData.Kind != MapCellType.Vert_Pass)
                        {
                            ExitPoint nextmapDoor = mapData.GetDoor(ExitPoint.Opposite(j));
                            directionGuide.AddDoorGuide(nextmapDoor);
                        }
                        else if (nextMapData.Kind != MapCellType.Hori_Pass &&
                            nextMapData.Kind != MapCellType.Vert_Pass)
                        {
                            directionGuide.AddDoorGuide(doorData);
                        }
                    }
                }
            }

            // MiniMapShown becomes true only once the doors have opened, so Update cannot switch
            // rooms while they are closed.
            MapSys.OpenCurrentMapDoors().Then(() =>
            {
                MiniMapShown = true;
                completion.Resolve();
            });

            return completion;
        }

        /// <summary>
        /// Creates the guide canvas at most once while it exists. Unity treats a destroyed object
        /// as false, so a new one can be made after it is destroyed.
        /// </summary>
        public void LoadGameGuideCanvas()
        {
            if (GameGuideCanvas)
                return;
            this.GameGuideCanvas = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.GameGuideCanvasPrefab);
        }

        public void UnloadGameGuideCanvas()
        {
            if (!GameGuideCanvas)
                return;
            UnityEngine.Object.Destroy(this.GameGuideCanvas);
        }

        /// <summary>
        /// Starts the guide on the GameGuide found in the scene, and shows the gold and soul
        /// display 0.1 seconds later. Throws if no GameGuide is in the scene.
        /// </summary>
        public void LoadGuide()
        {
            UnityEngine.Debug.Log("enter guide");
            UnityEngine.Object.FindObjectOfType<GameGuide.GameGuide>().StartGuide();
            StartCoroutine(WaitThenInvoke(0.1f, () =>
            {
                GameUI.Instance.ChangeShowGoldAndSoul(true);
            }));
        }

        /// <summary>
        /// Raises ChapterEntered and then rolls the summon ability pool for the new chapter's map.
        /// </summary>
        public void OnEnterChapter(int chapterUpper, int chapterLower)
        {
            if (ChapterEntered != null)
            {
                ChapterEntered(chapterUpper, chapterLower);
            }
            HandleAbilityPro();
        }

        /// <summary>
        /// Raises ChapterCleared. In a boss chapter, BossChapterCleared fires as well, after it.
        /// </summary>
        public void OnClearChapterEvent(int chapterUpper, int chapterLower)
        {
            if (ChapterCleared != null)
            {
                ChapterCleared(chapterUpper, chapterLower);
            }
            if (MapSys.CurChapterType(Instance.GameMode) == ChapterType.Boss)
            {
                if (BossChapterCleared != null) BossChapterCleared();
            }
        }

        /// <summary>
        /// Raises MapEntered, shows the chapter-complete banner in the room just before the last
        /// destination, and in Daily mode starts timing the counted rooms.
        /// </summary>
        public void OnEnterMap()
        {
            if (MapEntered != null)
            {
                MapEntered();
            }

            UnityEngine.Debug.Log("OnEnterMap");

            // The complete banner appears when the current room index is one less than the last
            // destination room id. For example, destinations [4, 12] show it on entering room 11.
            // Boss chapters skip it.
            if (GameMode == GameMode.Daily)
            {
                if (MapSys.CurChapterType(Instance.GameMode) != ChapterType.Boss)
                {
                    List<int> mapIds = MapSystem.Instance2.GetMapByType(MapCellType.Destination);
                    if (MapSys.Maps.CurrentRoomIndex == mapIds[mapIds.Count - 1] - 1)
                    {
                        ChapterInfoUI.Instance.ShowChapterComplete();
                    }
                }

                // In Daily mode, chapter 1 counts the odd rooms 1 to 9 and other chapters count
                // the even rooms 0 to 8. OnClearMap uses the same sets, so each enter entry pairs
                // with a clear entry.
                if (MapSys.ChapterIndex == 1)
                {
                    if (MapSys.Maps.CurrentRoomIndex == 1 ||
                        MapSys.Maps.CurrentRoomIndex == 3 ||
                        MapSys.Maps.CurrentRoomIndex == 5 ||
                        MapSys.Maps.CurrentRoomIndex == 7 ||
                        MapSys.Maps.CurrentRoomIndex == 9)
                    {
                        // The enter time is kept for OnClearMap, and a 0 damage entry is opened
                        // for this room.
                        MapEnterTime = UnityEngine.Time.time;
                        DailyEnterTimes.Add(0);
                    }
                }
                else
                {
                    if (MapSys.Maps.CurrentRoomIndex == 0 ||
                        MapSys.Maps.CurrentRoomIndex == 2 ||
                        MapSys.Maps.CurrentRoomIndex == 4 ||
                        MapSys.Maps.CurrentRoomIndex == 6 ||
                        MapSys.Maps.CurrentRoomIndex == 8)
                    {
                        MapEnterTime = UnityEngine.Time.time;
                        DailyEnterTimes.Add(0);
                    }
                }
            }
            else
            {
                if (MapSys.CurChapterType(Instance.GameMode) != ChapterType.Boss)
                {
                    List<int> mapIds = MapSystem.Instance2.GetMapByType(MapCellType.Destination);
                    if (MapSys.Maps.CurrentRoomIndex == mapIds[mapIds.Count - 1] - 1)
                    {
                        ChapterInfoUI.Instance.ShowChapterComplete();
                    }
                }
            }
        }

        /// <summary>
        /// Raises MapCleared, records the clear time of counted daily rooms, and kills all creeps
        /// and the boss left in the room.
        /// </summary>
        public void OnClearMap()
        {
            if (MapCleared != null)
            {
                MapCleared();
            }

            UnityEngine.Debug.Log("OnClearMap");
            if (GameMode == GameMode.Daily)
            {
                if (MapSys.ChapterIndex == 1)
                {
                    if (MapSys.Maps.CurrentRoomIndex == 1 ||
                        MapSys.Maps.CurrentRoomIndex == 3 ||
                        MapSys.Maps.CurrentRoomIndex == 5 ||
                        MapSys.Maps.CurrentRoomIndex == 7 ||
                        MapSys.Maps.CurrentRoomIndex == 9)
                    {
                        // The duration since MapEnterTime is truncated to whole seconds. For
                        // example, 37.8 seconds are stored as 37.
                        DailyClearTimes.Add((uint)(UnityEngine.Time.time - MapEnterTime));
                    }
                }
                else
                {
                    if (MapSys.Maps.CurrentRoomIndex == 0 ||
                        MapSys.Maps.CurrentRoomIndex == 2 ||
                        MapSys.Maps.CurrentRoomIndex == 4 ||
                        MapSys.Maps.CurrentRoomIndex == 6 ||
                        MapSys.Maps.CurrentRoomIndex == 8)
                    {
                        DailyClearTimes.Add((uint)(UnityEngine.Time.time - MapEnterTime));
                    }
                }
            }
            // Runs in every mode after the event, so leftover units born in this room die with the
            // clear.
            ClearAllCreep();
        }

        public void OnEnterBossMap()
        {
            if (BossMapEntered != null)
            {
                BossMapEntered();
            }
        }

        /// <summary>
        /// Does nothing if already in a fight, so FightEntered fires once per fight and the speed
        /// bonus is removed once.
        /// </summary>
        public void OnEnterFight()
        {
            if (this.IsInFight)
                return;
            UnityEngine.Debug.Log("进入战斗状态!");
            this.IsInFight = true;
            if (this.FightEntered == null)
                return;
            this.FightEntered();
        }

        /// <summary>
        /// Does nothing if not in a fight. On exit it restores the speed bonus, raises FightExited
        /// and removes creep bullets.
        /// </summary>
        public void OnExitFight()
        {
            if (!this.IsInFight)
                return;
            UnityEngine.Debug.Log("脱离战斗状态!");
            this.IsInFight = false;
            if (this.FightExited != null)
                this.FightExited();
            Singleton<UnitSpawnRoot>.Instance.KillBulletsOfType(UnitKind.Creep);
        }

        private void RaiseDailyChallengeStarted()
        {
            if (this.DailyChallengeStarted == null)
                return;
            this.DailyChallengeStarted();
        }

        private void RaiseFightTimeRecorded()
        {
            if (this.FightTimeRecorded != null)
                this.FightTimeRecorded();
            // Set after the event, so subscribers see the previous fight end time.
            this.LastFightEndTime = UnityEngine.Time.time;
        }

        /// <summary>
        /// Stamps the finish time and trims the longer of the enter and clear lists from the end
        /// until both have the same length. Example: 5 enters and 4 clears drop the last enter
        /// entry.
        /// </summary>
        public void OnFinishDailyChallenge(bool calc)
        {
            UnityEngine.Debug.Log("OnFinishDailyChallenge()");
            this.DailyFinishTime = UnityEngine.Time.time;
            if (this.DailyEnterTimes.Count > this.DailyClearTimes.Count)
            {
                while (this.DailyEnterTimes.Count > this.DailyClearTimes.Count)
                    this.DailyEnterTimes.RemoveAt(this.DailyEnterTimes.Count - 1);
            }
            else if (this.DailyEnterTimes.Count < this.DailyClearTimes.Count)
            {
                while (this.DailyClearTimes.Count > this.DailyEnterTimes.Count)
                    this.DailyClearTimes.RemoveAt(this.DailyClearTimes.Count - 1);
            }
            if (this.DailyChallengeFinished == null)
                return;
            this.DailyChallengeFinished();
        }

        /// <summary>
        /// Deals a fixed damage of 3.4028234e+08 to every creep born in the current room, and to
        /// each active hurt component of the room's boss, with the hero as the source.
        /// </summary>
        public void ClearAllCreep()
        {
            foreach (UnityEngine.Transform child in this.CreepHolder)
            {
                // Creeps born in other rooms are left alone, even though they share this holder.
                if (child.GetComponent<UnitController>().BornMapIndex == this.MapSys.Maps.CurrentRoomIndex)
                    child.GetComponent<HurtHealthCmp>().TakeDamage(this.HeroEntity, new DamageInfo(3.4028234e+08f, 0f, false, DamageKind.Normal, true));
            }
            // Inactive boss parts are skipped, so only parts that are currently shown take the
            // damage.
            BossController bossController = this.MapSys.Maps.CurrentRoom.Boss;
            if (bossController)
            {
                foreach (HurtBaseCmp hurtBaseCmp in bossController.GetComponentsInChildren<HurtBaseCmp>())
                {
                    if (hurtBaseCmp.gameObject.activeInHierarchy)
                        hurtBaseCmp.TakeDamage(this.HeroEntity, new DamageInfo(3.4028234e+08f, 0f, false, DamageKind.Normal, true));
                }
            }
        }

        /// <summary>
        /// Toggles the "speedup" modifier. If none exists with the hero as caster, one is added
        /// with the given movement bonus; otherwise the existing one is removed and bonus is
        /// ignored.
        /// </summary>
        public void HeroSpeedUp(float bonus)
        {
            UnitModifierCmp unitModifierCmp = this.HeroEntity.GetSceneComponent<UnitModifierCmp>();
            if (unitModifierCmp.GetModifierByNameAndCasterAndAbility("speedup", this.HeroEntity, null) == null)
            {
                Ability2 modifier = new Ability2(this.HeroEntity, this.HeroEntity, "speedup");
                modifier.SetProperty(StatType.MovementSpeed, AbilityOperation.Bonus, bonus.ToString());
                unitModifierCmp.AddModifier(modifier);
            }
            else
                unitModifierCmp.RemoveModifierByNameAndAbilityAndCaster("speedup", null, this.HeroEntity);
        }

        /// <summary>
        /// Rolls a chest for the current chapter and region, opens it, and drops the resulting
        /// weapon with a slot count based on the chapter and whether the current map is hidden. A
        /// null reward drops nothing.
        /// </summary>
        public void DropWeaponByChapter(UnityEngine.Vector2 dropPosition, UnityEngine.Vector3 targetPosition)
        {
            MapSystem mapSys = MapSystem.Instance2;
            MapDef chapterDef = new MapDef();
            chapterDef.mapId = new int[] { mapSys.ChapterIndex, mapSys.RegionIndex };
            ChestResult chestResult = ConfigManager.Instance.GetChest(chapterDef, null, true);
            ChestReward reward = ConfigManager.Instance.OpenChest(mapSys.ChapterIndex, chestResult, true);
            if (reward == null)
                return;
            int weaponSlotCount = ConfigManager.Instance.CalcWeaponSlotCount(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.CurrentUnit.IsHidden);
            mapSys.DropItemManager.DropWeapon(reward.Id, 1, weaponSlotCount, dropPosition, targetPosition);
        }

        // Six entries with equal weights of 17; the summon road samples two of them.
        private static readonly KeyValuePair<string, float>[] _sumAbilityTypes = new KeyValuePair<string, float>[6]
        {
            new KeyValuePair<string, float>("summon", 17f),
            new KeyValuePair<string, float>("crit", 17f),
            new KeyValuePair<string, float>("melee", 17f),
            new KeyValuePair<string, float>("control", 17f),
            new KeyValuePair<string, float>("fire", 17f),
            new KeyValuePair<string, float>("posion", 17f)
        };

        private void HandleAbilityPro()
        {
            MapDefinition room = MapSys.CurrentUnit;
            // Only the map titled "召唤之路" rolls a new pool. Elsewhere SumAbilityProArr keeps its
            // previous value, at first all six types.
            if (room == null || !(room.Title == "召唤之路"))
                return;
            // Replaces the pool with the sampled pair, so GetSumAbilitys then draws only from
            // those two types until the next summon-road chapter.
            this.SumAbilityProArr = RandomHelper.Sample<KeyValuePair<string, float>>(_sumAbilityTypes, 2);
        }

        /// <summary>
        /// Returns up to pickCount ability keys drawn from the current pool that are not already on
        /// the equipped weapon or the first backpack weapon. Returns null when there is no hero.
        /// </summary>
        public string[] GetSumAbilitys(int pickCount)
        {
            string[] result = new string[pickCount];
            KeyValuePair<string, float>[] sumAbilityProArr = this.SumAbilityProArr;
            // The result array is sized before this check. When fewer than pickCount keys qualify,
            // the trailing entries stay null.
            if (HeroEntity == null)
                return null;
            HeroWeaponCmp heroWeaponCmp = HeroEntity.GetSceneComponent<HeroWeaponCmp>();
            WeaponItem weapon1 = heroWeaponCmp.GetWeapon(0);
            WeaponItem backpackWeapon = heroWeaponCmp.GetBackpackWeapon(0);
            KeyValue[] randomAbilityDatas1 = weapon1.RandomAbilityDatas;
            KeyValue[] keyValueArray = backpackWeapon == null ? null : backpackWeapon.RandomAbilityDatas;
            // Collects the keys already rolled on both weapons, so they are not offered again.
            // Null entries are skipped.
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            if (randomAbilityDatas1 != null)
            {
                foreach (KeyValue keyValue in randomAbilityDatas1)
                {
                    if (keyValue != null)
                        dictionary[keyValue.Key] = true;
                }
            }
            if (keyValueArray != null)
            {
                foreach (KeyValue keyValue in keyValueArray)
                {
                    if (keyValue != null)
                        dictionary[keyValue.Key] = true;
                }
            }
            // The ids of both weapons go to the pool as exclusions. A missing backpack weapon is
            // passed as -1.
            int weaponId1 = weapon1.Id;
            int weaponId2 = backpackWeapon != null ? backpackWeapon.Id : -1;
            int[] excludeWeaponIds = new int[2] { weaponId1, weaponId2 };
            int pickedCount = 0;
            // Draws 8 weighted candidates. Example: with pickCount 3 and the first two candidates
            // already owned, the result is candidates 3, 4 and 5.
            List<KeyValue> keyValueList = Singleton<RandomItemAbilityPool>.Instance.DrawWeightedAbilitiesFiltered(8, sumAbilityProArr, excludeWeaponIds);
            for (int index = 0; index < keyValueList.Count; ++index)
            {
                KeyValue keyValue = keyValueList[index];
                if (!dictionary.ContainsKey(keyValue.Key))
                {
                    result[pickedCount] = keyValue.Key;
                    ++pickedCount;
                    if (pickedCount >= pickCount)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the "unfightspeed" modifier with a movement bonus of "2.0", then logs the resulting
        /// move speed.
        /// </summary>
        private void AddUnfightSpeed(Unit2 hero)
        {
            UnitModifierCmp unitModifierCmp = hero.GetSceneComponent<UnitModifierCmp>();
            Ability2 modifier = new Ability2(hero, hero, "unfightspeed");
            modifier.SetProperty(StatType.MovementSpeed, AbilityOperation.Bonus, "2.0");
            unitModifierCmp.AddModifier(modifier);
            UnityEngine.Debug.Log(hero.GetSceneComponent<MovementCmp>().MoveSpeed);
        }

        /// <summary>
        /// Removes the "unfightspeed" modifier with the hero as caster, then logs the move speed.
        /// </summary>
        private void RemoveUnfightSpeed(Unit2 hero)
        {
            hero.GetSceneComponent<UnitModifierCmp>().RemoveModifierByNameAndAbilityAndCaster("unfightspeed", null, hero);
            UnityEngine.Debug.Log(hero.GetSceneComponent<MovementCmp>().MoveSpeed);
        }

        /// <summary>
        /// Adds damage to the last daily enter entry. OnEnterMap must have added an entry first, or
        /// the index is -1 and the call throws.
        /// </summary>
        public void RecoredDailyChallengeHeroReducedHealth(uint damage)
        {
            this.DailyEnterTimes[this.DailyEnterTimes.Count - 1] += damage;
        }

        /// <summary>
        /// Seeds the daily random source, builds the challenge modifiers, and randomises the daily
        /// map configuration before the challenge ids are applied.
        /// </summary>
        private void OnChallengeSeedLoaded(int seed, int[] challengeIds)
        {
            this.DailyChallengeRandom = new System.Random(seed);
            this.DailyChallenge = new ChallengeModifiers();
            this.MapSys.RandDailyChallengeConfig(this.DailyChallengeRandom);
            this.DailyChallenge.SetChallengesByIds(challengeIds);
        }

        /// <summary>
        /// Stores the hero and grants the out-of-fight speed bonus when there is no fight to be in.
        /// </summary>
        private void OnHeroSpawned(Unit2 hero)
        {
            this._Hero = hero;
            // No map loaded, no current room (index -1), a non-boss room with no units, or a boss
            // room whose boss is dead all count as out of fight.
            if (this.MapSys.Maps != null && this.MapSys.Maps.RoomConfigs != null && this.MapSys.Maps.RoomCount > 0)
            {
                if (this.MapSys.Maps.CurrentRoomIndex == -1)
                    this.AddUnfightSpeed(this._Hero);
                else if (this.MapSys.Maps.CurrentRoom.Kind != MapCellType.Boss && this.MapSys.Maps.CurrentRoom.UnitCount == 0 || this.MapSys.Maps.CurrentRoom.Kind == MapCellType.Boss && this.MapSys.Maps.CurrentRoom.Boss.Dead)
                    this.AddUnfightSpeed(this._Hero);
            }
            else
                this.AddUnfightSpeed(this._Hero);
        }

        /// <summary>
        /// Outside the guide chapter, clearing the creeps shows the map-complete banner and opens
        /// the doors.
        /// </summary>
        private void OnCreepsCleared()
        {
            if (this.MapSys.IsGuideChapter())
                return;
            ChapterInfoUI.Instance.ShowMapComplete(null);
            this.OpenCurrentMapDoors();
        }

        /// <summary>
        /// Runs after doors close on room entry. If the room can open straight away and is visible,
        /// outside the guide chapter, the doors reopen and transition checks resume.
        /// </summary>
        private void OnMapDoorsClosed()
        {
            if (!this.MapSys.CanOpenCurrentMapDoors() || !this.MapSys.Maps.CurrentRoom.IsMapVisible)
                return;
            UnityEngine.Debug.Log("pass");
            if (this.MapSys.IsGuideChapter())
                return;
            this.OpenCurrentMapDoors();
        }

        /// <summary>
        /// Debug overlay, drawn only when GameConfig.DebugMode is set. A single "显示" button opens
        /// the full panel, and "隐藏" closes it again.
        /// </summary>
        private void OnGUI()
        {
            if (!GameConfig.DebugMode)
                return;
            if (!this.showCheat)
            {
                if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.9f, UnityEngine.Screen.height * 0.3f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "显示"))
                    this.showCheat = true;
                return;
            }
            // Logs a fixed bit field and its set bits, then opens the manual speed and gold
            // window.
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(0.0f, 0.0f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "加速"))
            {
                var bytes = new BitField(new ulong[]{
                    0xffff0000,0xffff0000
                });
                UnityEngine.Debug.Log(bytes.ToString());
                foreach (int item in bytes.GetSetBits())
                {
                    UnityEngine.Debug.LogError(item);
                }
                Singleton<WindowManager>.Instance.OpenWindow(WindowId.ManualSetSpeedAndGold, GameUI.Instance.WindowContainer, 0.8f);
            }
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(0.0f, UnityEngine.Screen.height * 0.1f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "加技能"))
                Singleton<WindowManager>.Instance.OpenWindow(WindowId.ManualLoadAbility, GameUI.Instance.WindowContainer, 0.8f);
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.1f, 0.0f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "隐藏基地"))
            {
                BasementController basementController = UnityEngine.Object.FindObjectOfType<BasementController>();
                if (basementController)
                {
                    CreativeSpore.SuperTilemapEditor.TilemapGroup tilemapGroup = basementController.GetComponentInChildren<CreativeSpore.SuperTilemapEditor.TilemapGroup>(true);
                    tilemapGroup.gameObject.SetActive(!tilemapGroup.gameObject.activeSelf);
                }
            }
            // Heals the hero by calling Heal(2, true) directly, without a hero null check.
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "加血"))
                this._Hero.GetSceneComponent<HealthCmp>().Heal(2, true);
            // The invincibility button shows its label from the current DamageImmue status and
            // toggles that status when pressed.
            if (this._Hero != null && UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.2f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), this._Hero.HasStatus(UnitState2.DamageImmue) ? "有敌" : "无敌"))
            {
                if (this._Hero.HasStatus(UnitState2.DamageImmue))
                    this._Hero.RemoveStatus(UnitState2.DamageImmue);
                else
                    this._Hero.AddStatus(UnitState2.DamageImmue);
            }
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(0.0f, UnityEngine.Screen.height * 0.2f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "路线"))
                Singleton<WindowManager>.Instance.OpenWindow(WindowId.ManualSetRoute, GameUI.Instance.WindowContainer, 0.8f);
            // Zooms the camera's orthographic size in or out by 0.1 per press, with the current
            // value shown beside the buttons.
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(0.0f, UnityEngine.Screen.height * 0.3f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "-"))
                CameraController.Instance.OrthographicSize -= 0.1f;
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.3f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "+"))
                CameraController.Instance.OrthographicSize += 0.1f;
            UnityEngine.GUI.Label(new UnityEngine.Rect(UnityEngine.Screen.width * 0.2f, UnityEngine.Screen.height * 0.3f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), string.Format("{0}", CameraController.Instance.OrthographicSize));
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.9f, UnityEngine.Screen.height * 0.2f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "清除"))
                this.ClearAllCreep();
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.9f, UnityEngine.Screen.height * 0.3f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "隐藏"))
                this.showCheat = false;
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.9f, UnityEngine.Screen.height * 0.4f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "生成怪物"))
                Singleton<WindowManager>.Instance.OpenWindow(WindowId.ManualSpawnCreep, GameUI.Instance.WindowContainer, 0.8f);
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.9f, UnityEngine.Screen.height * 0.5f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), "插入房间"))
                Singleton<WindowManager>.Instance.OpenWindow(WindowId.ManualSetInsertMap, GameUI.Instance.WindowContainer, 0.8f);
            // Toggles the map system's test route flag, with the label showing the action the next
            // press will take.
            if (UnityEngine.GUI.Button(new UnityEngine.Rect(UnityEngine.Screen.width * 0.9f, UnityEngine.Screen.height * 0.6f, UnityEngine.Screen.width * 0.1f, UnityEngine.Screen.height * 0.1f), this.MapSys.OpenTestRoute ? "关闭测试路线" : "开启测试路线"))
                this.MapSys.OpenTestRoute = !this.MapSys.OpenTestRoute;
        }
    }
}
