/*
 * Runs the basement hub scene: it finds the portal, chest, interactable props, hero stands and the
 * two reward chests under its own transform, and wires their events to handlers here. Props either
 * fire automatically on contact (gates) or wait for the hero to pick them up, which opens feature
 * windows gated by awarded medals, switches game mode or claims rewards. Tapping a hero stand
 * previews that hero; choosing one spawns it with its pet, makes the camera follow it and shows
 * the game UI. Entering the portal destroys the hub, resets journey stats and loads a chapter.
 * Drop notifications, coin fly-in effects and red-dot refreshes all act on the hero spawned here,
 * so they assume a hero has already been selected.
 */
using DG.Tweening;
using Promises;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rebellion.AssetBundles;
using Rebellion.Item;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Scripting;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;
using UnityWeld.Binding;
using Random = UnityEngine.Random;



namespace Rebellion
{
    /// <summary>
    /// Scene-wide controller exposed through a static instance, with UnityWeld-bound properties for
    /// the selected pet sprite and the mode label.
    /// </summary>
    [Binding]
    public sealed class BasementController : NotifyPropertyBehavior
    {
        // Prefabs
        public Transform WindowContainer;
        /// <summary>
        /// Hidden once a hero is chosen in SetSelectedHero.
        /// </summary>
        [SerializeField]
        private GameObject _selectUI;
        [SerializeField]
        private GameObject _forgePropNotification;

        // Cached components
        private ChestController _chest;
        /// <summary>
        /// Portal whose TeleportEvent ends the hub and starts a journey through OnProtalTeleport.
        /// </summary>
        private Protal _protal;
        /// <summary>
        /// Daily reward prop found under "Interactable/DailyReward"; its ClaimReward runs inside
        /// the daily award callback.
        /// </summary>
        private DailyRewardProp _dailyReward;

        // View States
        private bool _hideUIOnEnabled = false;

        // Models
        private Sprite _selectedPetSprite;
        /// <summary>
        /// Backing field for ModeText; it only changes through the property so the bound label is
        /// told of each change.
        /// </summary>
        private string _modeText;
       
        /// <summary>
        /// One SelectHero per direct child of "Hero", in hierarchy order; SetSelectedHero and
        /// SwitchHero search it by HeroId.
        /// </summary>
        private List<SelectHero> _heroes = new List<SelectHero>();

        /// <summary>
        /// Current game mode. It starts at the enum's zero value and is changed only by the
        /// SwitchGameMode prop, which pushes it to the environment and GameController through
        /// GoToMode.
        /// </summary>
        private GameMode _gameMode;

        // Cached components
        private CameraController _cameraCtrl;
        private BasementEnvController _envCtrl;
        /// <summary>
        /// Hero spawned by SetSelectedHero; null until then, and the drop handlers and coin effect
        /// read its position without a check.
        /// </summary>
        private UnitController _playerUnit;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so Instance is null before the scene wakes and
        /// after the hub is torn down.
        /// </summary>
        static BasementController s_Instance;
        public static BasementController Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// Camera position captured after the basement map loads; OnWindowOpened zooms back to it
        /// when the hero preview window closes.
        /// </summary>
        private Vector3 _mainCameraPos;
        /// <summary>
        /// Fraction of the start-to-target vector at which the coin arc's Bezier control point
        /// sits; 0.8 puts it four fifths of the way along.
        /// </summary>
        float _arcHeight = 0.8f;
        /// <summary>
        /// Scale of the sideways offset of the arc control point, applied to the start-to-target
        /// vector turned 90 degrees.
        /// </summary>
        float _arcRate = 0.5f;

        Camera _mainCamera;

        /// <summary>
        /// Reward chest found as "RChest2"; LoadCoinEffect flies 8 coins from the hero to its icon
        /// when it has coin to give.
        /// </summary>
        RChestController _shieldChestController;
        /// <summary>
        /// Reward chest found as "RChest1"; it gets the 6-coin fly-in after the "RChest2" one.
        /// </summary>
        RChestController _normalChestController;

        /// <summary>
        /// Every BasementProp under "Interactable", collected once in Awake; the notification,
        /// arrow, title and camera-look helpers search it linearly by Prop.
        /// </summary>
        BasementProp[] _basementProps;

        /// <summary>
        /// Filled by GetComponentsInChildren, which with no argument skips inactive objects, so it
        /// can hold fewer stands than _heroes.
        /// </summary>
        private SelectHero[] SelectHeros;

        /// <summary>
        /// Set to true in Awake.
        /// </summary>
        public bool canTryHero;

        /// <summary>
        /// The name passed to RaisePropertyChanged must match the property name or bound views will
        /// not refresh.
        /// </summary>
        [Binding]
        public Sprite SelectedPetSprite
        {
            get { return _selectedPetSprite; }
            set
            {
                _selectedPetSprite = value;
                RaisePropertyChanged("SelectedPetSprite");
            }
        }

        /// <summary>
        /// Bound label text, built from the translated mode name followed by the translated "mode"
        /// word.
        /// </summary>
        [Binding]
        public string ModeText
        {
            get { return _modeText; }
            set
            {
                _modeText = value;
                RaisePropertyChanged("ModeText");
            }
        }

        // Use this for initialization
        void Awake()
        {
            // Set first so code reached from the lookups below can already use Instance.
            s_Instance = this;

            // Camera.main is read once; the camera controller and the coin effects' screen
            // conversions depend on this camera.
            _mainCamera = Camera.main; ;
            _cameraCtrl = _mainCamera.GetComponent<CameraController>();
            // Transform.Find only searches direct children, so "protal", "Chest", "Interactable",
            // "Environment", "Hero", "RChest1" and "RChest2" must sit directly under this object
            // or the GetComponent calls fail.
            _protal = transform.Find("protal").GetComponent<Protal>();
            _protal.TeleportEvent += OnProtalTeleport;
            _chest = transform.Find("Chest").GetComponent<ChestController>();
            // The hub chest is set to a basement chest with one slot holding a weapon at chance 1.
            _chest.Config = new ChestResult(ChestType.basement, 1, new ChestItemRequest[] { new ChestItemRequest() { Item = Rebellion.Item.ItemKind.Weapon, Chance = 1f } });

            var interectableGroup = transform.Find("Interactable");
            _basementProps = interectableGroup.GetComponentsInChildren<BasementProp>();
            foreach (var item in _basementProps)
            {
                // Auto-trigger props (gates) react as soon as they fire AutoTriggered; all others
                // only fire PickedUp after the hero registers for them on entering their area.
                if (item.AutoTrigger)
                {
                    item.AutoTriggered += On_ActionTriggered;
                }
                else
                {
                    item.PickedUp += On_ActionTriggered_calledback;
                }
                
                // Every prop, either kind, shows or hides its title and handles its enter and exit
                // effects through these two handlers.
                item.Entered += On_EnterInteractableArea;
                item.Exited += On_LeaveInteractableArea;
            }

            _dailyReward = interectableGroup.Find("DailyReward").GetComponent<DailyRewardProp>();
            _envCtrl = transform.Find("Environment").GetComponent<BasementEnvController>();

            
            var heroGroup = transform.Find("Hero");
            // Tapping a stand and switching from it both open the same hero preview.
            foreach (Transform hero in heroGroup)
            {
                var script = hero.GetComponent<SelectHero>();
                _heroes.Add(script);
                script.TapHeroEvent += OnHeroTapped;
                script.SwitchHeroEvent += OnHeroTapped;
            }

            SelectHeros = heroGroup.GetComponentsInChildren<SelectHero>();
            
            // Subscribed to the window manager's close callback; OnWindowOpened acts when the
            // SelectHero window closes.
            Singleton<WindowManager>.Instance.CloseCallback += OnWindowOpened;
            // The three observers turn coin, item and forge drop notifications into pickups
            // spawned at the hero; OnDestroy removes them with matching handlers.
            NotificationCenter.AddObserver(Locks.ThreadLocks.SecondLock, new NotificationCenter.ParamsHandler(OnGetDropCoin));
            NotificationCenter.AddObserver(Locks.ThreadLocks.ThirdLock, new NotificationCenter.ParamsHandler(OnGetDropItem));
            NotificationCenter.AddObserver(Locks.ThreadLocks.FourthLock, new NotificationCenter.ParamsHandler(OnGetDropForge));
            // Debug builds add a ChapterCon two units right of the chest and three BossSelect
            // props stacked at heights 3.5, 5.5 and 7.5 above a point five units left of it.
            // OnProtalTeleport reads ChapterCon's Upper and Lower, so with it present the portal
            // loads that chapter instead of (1, 0).
            if (GameConfig.DebugMode)
            {
                GameObject chapterCon = Instantiate<GameObject>(AssetBundles.AssetBundleManager.LoadAsset<GameObject>("map/ChapterCon"));
                chapterCon.transform.SetParent(transform, false);
                chapterCon.transform.position = _chest.transform.position + 2*Vector3.right;
                
                
                GameObject BossSelect1 = Instantiate<GameObject>(AssetBundles.AssetBundleManager.LoadAsset<GameObject>("map/BossSelect"));
                BossSelect1.transform.SetParent(transform, false);
                BossSelect1.transform.position = _chest.transform.position - 5*Vector3.right + 3.5f*Vector3.up;
                BossSelect boss1 = BossSelect1.GetComponent<BossSelect>();
                boss1.Upper = 1;
                boss1.Lower = 5;

                GameObject BossSelect2 = Instantiate<GameObject>(AssetBundles.AssetBundleManager.LoadAsset<GameObject>("map/BossSelect"));
                BossSelect2.transform.SetParent(transform, false);
                BossSelect2.transform.position = _chest.transform.position - 5 * Vector3.right + 5.5f * Vector3.up;
                BossSelect boss2 = BossSelect2.GetComponent<BossSelect>();
                boss2.Upper = 2;
                boss2.Lower = 5;

                GameObject BossSelect3 = Instantiate<GameObject>(AssetBundles.AssetBundleManager.LoadAsset<GameObject>("map/BossSelect"));
                BossSelect3.transform.SetParent(transform, false);
                BossSelect3.transform.position = _chest.transform.position - 5 * Vector3.right + 7.5f * Vector3.up;
                BossSelect boss3 = BossSelect3.GetComponent<BossSelect>();
                boss3.Upper = 3;
                boss3.Lower = 5;
            }

           
            _shieldChestController = transform.Find("RChest2").GetComponent<RChestController>();
            _normalChestController = transform.Find("RChest1").GetComponent<RChestController>();
            canTryHero = true;

        }

        
        void Start()
        {
            // The game UI is hidden and deactivated until a hero is chosen; SetSelectedHero
            // reactivates it.
            GameUI.Instance.Hide(false, 0.3f);
            GameUI.Instance.gameObject.SetActive(false);
            
            InitDataFromProfile();
            Singleton<SoundManager>.Instance.StopMusic();
            CheckRemainCanGetBoxCoin();
            // InvokeRepeating calls the method by name, so renaming CheckRemainCanGetBoxCoin
            // silently stops the 10-second refresh.
            InvokeRepeating("CheckRemainCanGetBoxCoin", 10f, 10f);

            PlayerData profile = ModuleLocator.Get<PlayerData>();
            // Also marks the smithy build as pending on the shared profile each time the hub
            // starts.
            profile.RequestMonsterList();
            profile.IsSmithyBuildPending = true;
            
        }



        void OnDestroy()
        {

            // Clearing the instance first makes later Instance reads return null rather than a
            // destroyed object.
            s_Instance = null;
            Singleton<WindowManager>.Instance.CloseCallback -= OnWindowOpened;

            // Unity's overloaded bool check on the component is false both when no hero was
            // spawned and when it has been destroyed.
            if (_playerUnit)
            {
                _playerUnit.StateChanged -= OnPlayerStateChanged;
            }

            NotificationCenter.RemoveObserver(Locks.ThreadLocks.SecondLock, new NotificationCenter.ParamsHandler(OnGetDropCoin));
            NotificationCenter.RemoveObserver(Locks.ThreadLocks.ThirdLock, new NotificationCenter.ParamsHandler(OnGetDropItem));
            NotificationCenter.RemoveObserver(Locks.ThreadLocks.FourthLock, new NotificationCenter.ParamsHandler(OnGetDropForge));
            
        }


        /// <summary>
        /// Real time of the last refresh; it stays at zero until the first one.
        /// </summary>
        float lastCheckCoinRemainTime;

        void CheckRemainCanGetBoxCoin()
        {
            // Refreshes at most once per 10 seconds of real time. For example with the last
            // refresh at 12.0, a call at 21.9 does nothing and a call at 22.1 refreshes.
            if (Time.realtimeSinceStartup > lastCheckCoinRemainTime + 10f) {
                lastCheckCoinRemainTime = Time.realtimeSinceStartup;
                TextMeshProUGUI _coinNumText = transform.Find("Interactable/GameEntry/Canvas/Image/Text").GetComponent<TextMeshProUGUI>();
                PlayerData _profile = ModuleLocator.Get<PlayerData>();
                _profile.CheckRemainCanGetBoxCoin();

                // Shows the box coin limit in yellow over ServerSettings.MaxCacheSize in grey,
                // using TextMeshPro rich text tags.
                _coinNumText.text = string.Format("<color=yellow>{0}</color>/<#b3b3b3>{1}</color>", _profile.NormalBoxCoinLimit, ServerSettings.MaxCacheSize);  
            }
            
        }


        void InitDataFromProfile()
        {
            ModuleLocator.Get<LocalDatabase>();
            PlayerData profile = ModuleLocator.Get<PlayerData>();

            // With a selected pet its sprite is loaded; no hero exists yet, so SetSelectedPet
            // spawns nothing here.
            HeroProgress _mainPet = profile.FindSelectedPet();
            

            if (_mainPet != null)
            {
                int petID = _mainPet.HeroId;
                SetSelectedPet(petID);
                
            }

            // The mode label is only filled once challenge mode is unlocked; otherwise it keeps
            // its previous value.
            if (ModuleLocator.Get<PlayerData>().ChallengeUnlocked)
            {
                ModeText = LocalizationManager.Translate(_gameMode.ToString()) + LocalizationManager.Translate("mode");

            }

            // Pushes the current mode to the environment and GameController before the basement
            // map is loaded.
            GoToMode(_gameMode);

            MapSystem.Instance2.LoadBasement(GetComponentInChildren<CreativeSpore.SuperTilemapEditor.TilemapGroup>());
            // Captured after the map loads and before any hero zoom, so it is the resting camera
            // position used by OnWindowOpened.
            _mainCameraPos = _cameraCtrl.transform.position;
            // Ambient light
            RenderSettings.ambientLight = new Color(0.27f, 0.35f, 0.51f, 1.0f);
            UpdateAllNotifications();


            PlayerData _profile = ModuleLocator.Get<PlayerData>();
            // Returning players land straight on a hero: ExtraCounter holds a hero id, and only a
            // hero the profile knows with level above zero is placed at "LastHeroPos" with the
            // reward coin effect.
            if (_profile.HasFirstAchievementProgress() && _profile.ExtraCounter != 0)
            {
                HeroData2 curUnitHeroData = _profile.FindHeroById(_profile.ExtraCounter);
                if(curUnitHeroData != null && curUnitHeroData.Level > 0)
                    SetSelectedHero(_profile.ExtraCounter, true);
            }

            
        }


       
        public void UpdateHeroOpen()
        {
            // Only refreshes stands that were active when Awake collected SelectHeros.
            foreach (var item in SelectHeros)
                item.UpdateHeroOpen();
        }

        public void UpdateAllNotifications()
        {
            var profile = ModuleLocator.Get<PlayerData>();
            // Forge and achievement red dots need profile data that may still be loading; each
            // either updates now or starts a coroutine that polls every frame until the data is
            // ready.
            if (profile.IsCardDataLoaded)
                UpdateForgePropNotification();
            else
                StartCoroutine(GetForgePropNotificationText());

            if (profile.IsPlayerDataLoaded)
                GetAchievementPropNotificationText();
            else
                StartCoroutine(WaitAchievementPropNotification());

            // The remaining notifications read data that is used without waiting for a load flag.
            GetDailyChallengeNotificationText();
            GetCollectionsNotificationText();
            GetSelectPetNotificationText();
            GetLuckyDrawNotificationText();
            UpdateShopNotification();
            UpdateGameEntryNotification();
            UpdateGameModeNotification();

            
        }


        public void UpdateGameEntryNotification()
        {
            // The red dot shows while the profile tracks the entity for GameEntry; the click hint
            // is always requested.
            bool initNewHero = ModuleLocator.Get<PlayerData>().IsTrackedEntity(PropType.GameEntry);

            UpdatePropNotification(PropType.GameEntry, initNewHero, true);
        }

        public void UpdateGameModeNotification()
        {
            bool initNewHero = ModuleLocator.Get<PlayerData>().IsTrackedEntity(PropType.SwitchGameMode);

            UpdatePropNotification(PropType.SwitchGameMode, initNewHero, true);
        }


        public void UpdateShopNotification()
        {
            // Free shop items raise the red dot; before the shop list loads, a coroutine waits a
            // frame at a time and updates once it has.
            var shopProfile = ModuleLocator.Get<ShopManager2>();

            if (shopProfile.HasListLoaded)
            {
                UpdatePropNotification(PropType.Shop, shopProfile.HasFreeItems(), true);
            }
            else
            {
                StartCoroutine(GetShopNotificationText());
            }
        }

        IEnumerator GetShopNotificationText()
        {
            var shopProfile = ModuleLocator.Get<ShopManager2>();

            while (!shopProfile.HasListLoaded)
                yield return null;
            UpdatePropNotification(PropType.Shop, shopProfile.HasFreeItems(), true);

        }

        void GetCollectionsNotificationText()
        {
            var profile = ModuleLocator.Get<PlayerData>();
            // Collections never shows a red dot; its click hint depends only on the fifteenth
            // medal flag.
            UpdatePropNotification(PropType.Collections, false, profile.IsMedalFifteenAwarded());
        }

        void GetSelectPetNotificationText()
        {
            var profile = ModuleLocator.Get<PlayerData>();

            // Same pattern for pet selection, keyed on the eighth medal flag.
            UpdatePropNotification(PropType.SelectPet, false, profile.IsMedalEightAwarded());
        }



        void GetLuckyDrawNotificationText()
        {
            var profile = ModuleLocator.Get<PlayerData>();

            
            // Same pattern for the lucky draw, keyed on the thirty-first medal flag.
            UpdatePropNotification(PropType.LuckyDraw, false, profile.IsMedalThirtyOneAwarded());
        }

        IEnumerator GetForgePropNotificationText()
        {
            
            var profile = ModuleLocator.Get<PlayerData>();

            // Polls once per frame; if card data never loads, the coroutine keeps running until
            // this object is destroyed.
            while (!profile.IsCardDataLoaded)
                yield return null;
            
            UpdateForgePropNotification();
        }

        IEnumerator WaitAchievementPropNotification()
        {

            var profile = ModuleLocator.Get<PlayerData>();

            while (!profile.IsPlayerDataLoaded)
                yield return null;

            GetAchievementPropNotificationText();
        }

        void GetAchievementPropNotificationText()
        {
            var profile = ModuleLocator.Get<PlayerData>();
            // Red dot while an achievement reward is waiting; the click hint needs the fourth
            // medal.
            bool isRedDotShow = AchievementManager.Instance.HasRewardToClaim();

            UpdatePropNotification(PropType.Achievement, isRedDotShow, profile.IsMedalFourAwarded());
        }

        void GetDailyChallengeNotificationText()
        {
            var profile = ModuleLocator.Get<PlayerData>();

            // The daily challenge red dot follows ChallengeAwardClaimed directly; the click hint
            // needs the tenth medal.
            bool newHavePet = profile.ChallengeAwardClaimed;

            UpdatePropNotification(PropType.DailyChallenge, newHavePet, profile.IsMedalTenAwarded());
        }

        public void UpdateForgePropNotification()
        {
            var profile = ModuleLocator.Get<PlayerData>();

            bool findHaveRedDot1 = Singleton<NpcChoicePool>.Instance.HasPendingChoice();
            bool findHaveRedDot2 = Singleton<RandomItemAbilityPool>.Instance.HasOpenAbilityOwned();
            bool findHaveRedDot3 = Singleton<OrnamentCollection>.Instance.HasPendingOpenOrnament();

            // Non-short-circuit OR, so all three pools are queried. The forge red dot shows if any
            // one reports something pending, for example true, false, false gives true.
            bool findHaveRedDot = findHaveRedDot1 | findHaveRedDot2 | findHaveRedDot3;

            UpdatePropNotification(PropType.Forge, findHaveRedDot, profile.IsMedalTwoAwarded());

        }

        /// <summary>
        /// Only the first prop of the given type gets the update; if none matches, nothing happens.
        /// </summary>
        public void UpdatePropNotification(PropType propType, bool hasRedDotNotifation, bool hasShowClickPropNotification)
        {
            int _propTypeCount = _basementProps.Length;
            for (int i = 0; i < _propTypeCount; i++)
            {
                if (_basementProps[i].Prop == propType)
                {
                    _basementProps[i].ShowNotification(hasRedDotNotifation, hasShowClickPropNotification);
                    break;
                }
            }
        }

        void OnPlayerStateChanged(UnitState2 state)
        {
            // Flag test on the status bits: the chest is upgraded only when BestInitTreasureBox is
            // among them.
            if ((state & UnitState2.BestInitTreasureBox) == 0)
                return;

            // SetSelectedHero calls this with the new hero's current statuses, so a hero that
            // starts with the flag gets the maxed chest at once.
            _chest.UpgradeToMax();
        }

        void OnProtalTeleport(UnitController unitController)
        {
            // Unity's Destroy takes effect at the end of the frame, so the rest of this method
            // still runs with this object intact.
            Destroy(gameObject);

            GameStatistics statistics = ModuleLocator.Get<GameStatistics>();
            // Resets the per-journey creep kill count and saves stats before the chapter loads.
            statistics.ResetStat(StatType2.CreepKilledThisJourney);
            statistics.SaveAsync();

            GameController.Instance.InitJourneyStartSoul();

            // Without a ChapterCon in the scene the journey always starts at chapter (1, 0),
            // entering from the bottom.
            ChapterCon chapterCon = FindObjectOfType<ChapterCon>();
            if (chapterCon)
                GameController.Instance.LoadChapter(chapterCon.Upper, chapterCon.Lower, Direction2.Bottom, -1);
            else
                GameController.Instance.LoadChapter(1, 0, Direction2.Bottom, -1);
            GameUI.Instance.ChangeShowGoldAndSoul(true);

            //Umeng
            string event_Id_ = StatTracker.Instance.UseHeroMessage;

            // The analytics event records the device id and the unit's Rank under the key
            // "hero_id".
            var _dic = new Dictionary<string, object>();
            _dic.Add("user_id", PlayerProfile.Instance.DeviceId);
            _dic.Add("hero_id", unitController.Data.Rank);

            Umeng.AnalyticsTracker.OnEventWithParameters(event_Id_, _dic);
        }

        public void SetGameArrowVisible(bool visible)
        {
            // Affects only the first GameEntry prop in the array.
            int _propTypeCount = _basementProps.Length;
            for (int i = 0; i < _propTypeCount; i++)
            {
                if (_basementProps[i].Prop == PropType.GameEntry)
                {
                    _basementProps[i].ShowGameArrow(visible);
                    break;
                }
            }
        }


        /// <summary>
        /// Same first-match search as UpdatePropNotification, toggling the prop's title.
        /// </summary>
        public void PropShowTitle(PropType basementPropType, bool display)
        {
            int _propTypeCount = _basementProps.Length;
            for (int i = 0; i < _propTypeCount; i++)
            {
                if (_basementProps[i].Prop == basementPropType)
                {
                    _basementProps[i].ShowTitle(display);
                    break;
                }
            }
        }

        private void On_EnterInteractableArea(BasementProp Bprop, UnitController mainPlayer)
        {
            // Every prop shows its title on entry, whether or not it auto-triggers.
            Bprop.ShowTitle(true);
            if (!Bprop.AutoTrigger)
            {
                if (Bprop.Prop == PropType.GameEntry)
                {
                    // The portal's Spine animation is reset to setup pose before playing "1" once,
                    // so it restarts cleanly even mid-animation; sound 4003 plays with it.
                    SkeletonAnimation portalAnim = Bprop.GetComponentInChildren<SkeletonAnimation>();
                    portalAnim.skeleton.SetToSetupPose();
                    portalAnim.AnimationState.SetAnimation(0, "1", false);
                    Singleton<SoundManager>.Instance.PlaySound(4003, false);
                }
                else if(Bprop.Prop == PropType.Forge)
                {
                    // Entering the forge area writes 0 to the PlayerPrefs key
                    // GameConfig.EncodedValue7.
                    PlayerPrefs.SetInt(GameConfig.EncodedValue7, 0);
                }


                // Registering with the hero's HeroCmp is what lets a later pickup raise PickedUp,
                // which reaches On_ActionTriggered_calledback.
                mainPlayer.GetComponent<HeroCmp>().RegisterPickUpEvent(Bprop);
            }
            else
            {
                PropType key = Bprop.Prop;
                switch (key)
                {
                    // Auto-trigger props of type Gate are assumed to be GateProp; the cast throws
                    // if one is not.
                    case PropType.Gate:
                        {
                            ((GateProp)Bprop).Open();
                            break;
                        }
                }
            }
        }

        private void On_LeaveInteractableArea(BasementProp prop,  UnitController mainPlayer)
        {
            prop.ShowTitle(false);
            if (!prop.AutoTrigger)
            {
                // Mirrors the entry effect: the portal plays animation "2" from setup pose with
                // sound 4004.
                if (prop.Prop == PropType.GameEntry)
                {
                    SkeletonAnimation portalAnim = prop.GetComponentInChildren<SkeletonAnimation>();
                    portalAnim.skeleton.SetToSetupPose();
                    portalAnim.AnimationState.SetAnimation(0, "2", false);
                    Singleton<SoundManager>.Instance.PlaySound(4004, false);
                }

                // Unregistering stops a pickup firing after the hero leaves the area.
                mainPlayer.GetComponent<HeroCmp>().UnRegisterPickUpEvent(prop);
            }
            else
            {
                PropType key = prop.Prop;
                switch (key)
                {
                    case PropType.Gate:
                        {
                            ((GateProp)prop).Close();
                            break;
                        }
                }
            }
        }

        private void On_ActionTriggered(BasementProp Bprop, UnitController CurUnitCtrl)
        {

            PropType key = Bprop.Prop;
            // Only gates respond to AutoTriggered; any other auto-trigger type is ignored.
            if (key == PropType.Gate)
                ((GateProp)Bprop).Open();
            else
                return;
        
           
        }

        private void On_ActionTriggered_calledback(BasementProp Bprop, UnitController CurUnitCtrl)
        {
           
            // Set by HideUIAnimToggle and cleared in OnFinishHide, so pickups during the UI hide
            // animation are dropped rather than opening a second window.
            if (_hideUIOnEnabled)
            {
                return;
            }
            Debug.Log("Do Action " + Bprop.Prop);
            PlayerData profile = ModuleLocator.Get<PlayerData>();
            // Locked features show a translated lock popup; unlocked ones refresh their red dot
            // first, open their window in WindowContainer and start the UI hide.
            switch (Bprop.Prop)
            {
                // Any prop type without a case below does nothing.
                default:
                    return;

                case PropType.SelectPet:
                    {
                        if (profile.IsMedalEightAwarded())
                        {
                            GetSelectPetNotificationText();
                            Singleton<WindowManager>.Instance.OpenWindow(WindowId.SelectPet, WindowContainer, 0.8f);
                            HideUIAnimToggle();
                        }
                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_pet"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }
                        break;
                    }
                case PropType.PetLifeUpgrade:
                    {
                        if (profile.IsMedalEightAwarded())
                        {
                            // The pet upgrade windows are set to the selected pet when there is
                            // one; without a pet they open unset.
                            GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.PetLifeUpgrade, WindowContainer, 0.8f);
                            HeroProgress mainPetInfo = profile.FindSelectedPet();
                            if (mainPetInfo != null)
                                go.GetComponent<PetLifeUpgradeUI>().SetPet(mainPetInfo.HeroId);
                            HideUIAnimToggle();
                        }
                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_pet"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }
                        break;
                    }
                case PropType.PetUpgrade:
                    {
                        if (profile.IsMedalEightAwarded())
                        {
                            GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.PetUpgrade, WindowContainer, 0.8f);
                            HeroProgress mainPetInfo = profile.FindSelectedPet();
                            if (mainPetInfo != null)
                                go.GetComponent<PetUpgradeUI>().SetPet(mainPetInfo.HeroId);
                            HideUIAnimToggle();
                        }
                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_pet"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }

                        break;
                    }

                case PropType.HeroSpeedUpgrade:
                    {
                        GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.HeroSpeedUpgrade, WindowContainer, 0.8f);
                        // Hero upgrade windows use the picking unit's Rank as the hero id.
                        go.GetComponent<HeroSpeedUpgradeUI>().SetHero(CurUnitCtrl.Data.Rank);
                        HideUIAnimToggle();
                        break;
                    }
                case PropType.PetAttackUpgrade:
                    {
                        if (profile.IsMedalEightAwarded())
                        {
                            GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.PetAttackUpgrade, WindowContainer, 0.8f);
                            HeroProgress mainPetInfo = profile.FindSelectedPet();
                            if (mainPetInfo != null)
                                go.GetComponent<PetAttackUpgradeUI>().SetPet(mainPetInfo.HeroId);
                            HideUIAnimToggle();
                        }

                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_pet"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }

                        break;
                    }
                case PropType.HeroLevelUp:
                    {
                        GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.UpgradeHero, WindowContainer, 0.8f);
                        go.GetComponent<UpgradeHeroUI>().SetHero(CurUnitCtrl.Data.Rank);
                        HideUIAnimToggle();

                        break;
                    }
                case PropType.LuckyDraw:

                    {
                        if (profile.IsMedalThirtyOneAwarded())
                        {
                            GetLuckyDrawNotificationText();
                            GameObject go = Singleton<WindowManager>.Instance.OpenWindow(WindowId.LuckyDraw, WindowContainer, 0.8f);
                            // The lucky draw window is handed the unit that picked the prop.
                            go.GetComponent<LuckyDrawUI>().ControlledUnit = CurUnitCtrl;
                            HideUIAnimToggle();
                        }

                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_luckydraw"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }

                        break;
                    }

                case PropType.SwitchGameMode:
                    {
                        // Cycles between the two modes whose integer values are 0 and 1: 0 becomes
                        // 1, 1 becomes 0. The label, environment and sound follow the new value.
                        _gameMode = (GameMode)(((int)_gameMode + 1) % 2);

                        ModeText = LocalizationManager.Translate(_gameMode.ToString()) + LocalizationManager.Translate("mode");
                        GoToMode(_gameMode);

                        if (_gameMode == GameMode.Easy)
                        {
                            Singleton<SoundManager>.Instance.PlaySound(4007, false);
                        }

                        else if (_gameMode == GameMode.Hard)
                        {
                            Singleton<SoundManager>.Instance.PlaySound(4006, false);

                        }

                        else if (_gameMode == GameMode.Daily)
                        {
                            Singleton<SoundManager>.Instance.PlaySound(4005, false);

                        }

                        break;
                    }

                case PropType.Statistic:
                    {
                        Singleton<WindowManager>.Instance.OpenWindow(WindowId.Statics, WindowContainer, 0.8f);
                        HideUIAnimToggle();
                        break;
                    }

                case PropType.Collections:
                    {
                        if (profile.IsMedalFifteenAwarded())
                        {
                            GetCollectionsNotificationText();
                            Singleton<WindowManager>.Instance.OpenWindow(WindowId.Collections, WindowContainer, 0.8f);
                            HideUIAnimToggle();
                        }
                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_collections"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }
                        break;
                    }
                case PropType.DailyReward:
                    {
                        Debug.Log("Collect reward");
                        // The claim only runs while DailyAwardClaimed is true; the callback clears
                        // it, so a second pickup before it changes does nothing here.
                        if (profile.DailyAwardClaimed)
                        {
                            // Runs after the profile finishes the claim: the prop plays its claim,
                            // the reward window shows the returned dice number and the UI hide
                            // starts.
                            profile.ClaimDailyAward((diceNum) =>
                            {
                                _dailyReward.ClaimReward();
                                Singleton<WindowManager>.Instance.OpenWindow(WindowId.DailyReward, WindowContainer, 0.8f).GetComponent<DailyRewardUI>().SetReward(diceNum);

                                profile.DailyAwardClaimed = false;
                                HideUIAnimToggle();
                            });

                        }
                        break;
                    }
                case PropType.Donation:
                    {
                        Singleton<WindowManager>.Instance.OpenWindow(WindowId.Donation, WindowContainer, 0.8f);
                        HideUIAnimToggle();
                        break;
                    }
                case PropType.Advertisement:
                    {
                        // Shows a fixed untranslated message with an OK button; no window opens
                        // and the UI stays visible.
                        Popup.Create("广告接口已关闭", null).AddAction(LocalizationManager.Translate("button_ok"));
                        
                        break;
                    }
                case PropType.Achievement:
                    {
                        
                        if (profile.IsMedalFourAwarded())
                        {
                            GetAchievementPropNotificationText();
                            Singleton<WindowManager>.Instance.OpenWindow(WindowId.Achievement, WindowContainer, 0.8f);
                            HideUIAnimToggle();
                        }
                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_achievement"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }
                        break;
                    }
                case PropType.Forge:
                    {
                        if (profile.IsMedalTwoAwarded())
                        {
                            UpdateForgePropNotification();
                            Singleton<WindowManager>.Instance.OpenWindow(WindowId.Forge, WindowContainer, 0.8f);
                            HideUIAnimToggle();
                        }
                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_forge"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }
                        break;
                    }
                case PropType.DailyChallenge:
                    {
                        if (profile.IsMedalTenAwarded())
                        {
                            GetDailyChallengeNotificationText();
                            Singleton<WindowManager>.Instance.OpenWindow(WindowId.DailyChallenge, WindowContainer, 0.8f);
                            HideUIAnimToggle();
                        }
                        else
                        {
                            Popup.Create(LocalizationManager.Translate("tips_locksystem_dailychallenge"), null).AddAction(LocalizationManager.Translate("button_ok"));
                        }
                        break;
                    }

                case PropType.Shop:
                    {
                        Singleton<WindowManager>.Instance.OpenWindow(WindowId.Shop, WindowContainer, 0.8f);
                        HideUIAnimToggle();
                        break;
                    }

                // Gates and the start-game prop are handled elsewhere and do nothing on pickup.
                case PropType.Gate:
                case PropType.StartGame:
                    break;
            }
        }


        void GoToMode(GameMode gameMode)
        {
            // Keeps the environment visuals and GameController's mode in step; both are always
            // changed together.
            _envCtrl.ChangeMode(gameMode);
            GameController.Instance.GameMode = gameMode;
        }

        // Public functions
        public void LookOpenSystem(PropType basementPropType)
        {
            StartCoroutine(StartLookOpenSystem(basementPropType));
        }

        
        
        /// <summary>
        /// Points the camera at the first prop of the given type, holds, then restores the previous
        /// follow target. Holds are 3.5 seconds, 6.0 for DailyChallenge and 5.0 for GameEntry or
        /// SwitchGameMode; with no matching prop the camera stays put but the wait still runs.
        /// </summary>
        IEnumerator StartLookOpenSystem(PropType basementPropType)
        {
            // Move camera to the prop
            CameraController _cameraCtrl = _mainCamera.GetComponent<CameraController>();
            // Saved so the camera returns to whatever it followed before, normally the hero's
            // look-at point.
            Transform origin = _cameraCtrl.FollowTarget;
            for (int i = 0, l = _basementProps.Length; i < l; i++)
            {
                if (_basementProps[i].Prop == basementPropType)
                {
                    _cameraCtrl.FollowTarget = _basementProps[i].transform;
                    break;
                }
            }

            yield return new WaitForSeconds(3.5f);
            if (basementPropType == PropType.DailyChallenge)
                yield return new WaitForSeconds(2.5f);
            else if (basementPropType == PropType.GameEntry)
                yield return new WaitForSeconds(1.5f);
            else if (basementPropType == PropType.SwitchGameMode)
                yield return new WaitForSeconds(1.5f);
            _cameraCtrl.FollowTarget = origin;

        }

        void OnHeroTapped(SelectHero selectHero, int heroId)
        {
            Debug.Log("View Hero " + heroId);
            SelectHeroWindow window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.SelectHero, WindowContainer, 0.8f).GetComponent<SelectHeroWindow>();
            // A hero missing from the profile or at level 0 is shown as not owned; a null heroData
            // is passed through as is.
            HeroData2 heroData = ModuleLocator.Get<PlayerData>().FindHeroById(heroId);
            if (heroData != null)
                window.SetHero(heroData, heroData.Level > 0);
            else
                window.SetHero(heroData, false);

            // Zooms toward the stand; OnWindowOpened zooms back to _mainCameraPos when the
            // SelectHero window closes.
            _cameraCtrl.Zoom(_cameraCtrl.OffsetPosition(selectHero.transform.position), 1.5f, 0.3f);
        }

        public void SetSelectedPet(int petId)
        {
            PetData petData = ConfigManager.Instance.GetPetData(petId);
            // Unknown pet ids leave both the sprite and the spawned pet unchanged.
            if (petData == null)
                return;

            SelectedPetSprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(petData.Texture);
            // With a hero already present, the new pet is spawned beside it and registered as both
            // the hero's HeroUnit and its summon.
            if (_playerUnit)
            {
                UnitController pet = UnitSpawnMgr.Instance.SpawnPet(_playerUnit.Data, petId, _playerUnit.transform.position);
                HeroCmp heroCmp = _playerUnit.GetComponent<HeroCmp>();
                heroCmp.HeroUnit = pet.Data;
                ComponentExtensions.GetOrAddComponent<SummonCmp>(heroCmp.gameObject).SummonUnit(pet.Data);
            }
        }

        public void SetSelectedHero(int heroId, bool fromLastPosition = false)
        {
            Debug.Log("SetSelectedHero():" + heroId + "," + fromLastPosition.ToString());
            // First throws InvalidOperationException when no stand has this hero id.
            SelectHero selectHero = _heroes.Where(p => p.HeroId == heroId).First();
            // The playable hero spawns on its stand's position and the stand figure is hidden;
            // SwitchHero shows it again.
            UnitController hero = UnitSpawnMgr.Instance.SpawnHero(heroId, selectHero.transform.position, true);
            HeroCmp heroCmp = hero.GetComponent<HeroCmp>();
            // Stands marked Flip make the spawned hero face left by a one-step move.
            if (selectHero.Flip)
            {
                hero.GetComponent<ModelSpineCmp>().Move(Vector2.left);
            }
            selectHero.gameObject.SetActive(false);

            PlayerData profile = ModuleLocator.Get<PlayerData>();
            // Pets only exist after the eighth medal; in that state a missing selected pet is
            // logged as an error and the hero spawns alone.
            if (profile.IsMedalEightAwarded())
            {
                HeroProgress mainPet = profile.FindSelectedPet();
                if (mainPet != null)
                {
                    UnitController pet = UnitSpawnMgr.Instance.SpawnPet(hero.Data, mainPet.HeroId, hero.transform.position);
                    heroCmp.HeroUnit = pet.Data;
                    ComponentExtensions.GetOrAddComponent<SummonCmp>(hero.gameObject).SummonUnit(pet.Data);
                }
                else
                {
                    Debug.LogError("Pet didn't selected ");
                }
            }

            // From here the hero is the unit the drop handlers, coin effects and later pet swaps
            // use.
            _playerUnit = hero;
            _mainCamera.GetComponent<CameraController>().FollowTarget = heroCmp.CameraLookAt;
            GameUI.Instance.gameObject.SetActive(true);
            _selectUI.SetActive(false);
            OnPlayerStateChanged(_playerUnit.Data.Statuses);
            ShowUIAnimToggle();

            // Disabling every stand script stops further taps and switches from opening previews
            // once a hero is in play.
            foreach (SelectHero item in _heroes)
                item.enabled = false;

            foreach (ToggleAnimation toggle in GetComponentsInChildren<ToggleAnimation>())
                toggle.Toggle(true);

            // Returning players are moved to "LastHeroPos" and shown the reward coin fly-in there.
            if (fromLastPosition)
            {
                Transform lastHeroPos = transform.Find("LastHeroPos");
                _playerUnit.gameObject.transform.position = lastHeroPos.position;
                PlayRewardCoins();
            }

            if (profile.HasFirstAchievementProgress())
            {
                // Shows a translated greeting keyed by "select_hero_" plus the hero's Rank, 1.36
                // units above the hero.
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide(LocalizationManager.Translate("select_hero_" + _playerUnit.Data.Rank), _playerUnit.transform, new Vector3(0f, 1.36f), 0.85f);
            }
        }

        void PlayRewardCoins()
        {
            StartCoroutine(LoadCoinEffect());
        }

        public IPromise2 SwitchHero(int heroId)
        {
            // Despawns the active hero and its pet through TrashMan and puts the hero's own stand
            // back where the hero stood; the returned promise is already complete.
            Unit2 hero = GameController.Instance.HeroEntity;
            // First throws if no stand has heroId, so an unknown id stops the swap before anything
            // is despawned.
            _heroes.Where(p => p.HeroId == heroId).First();
            Component second = _heroes.Where(p => p.HeroId == hero.Rank).First();

            TrashMan.despawn(hero.GetController().gameObject);
            Unit2 pet = hero.GetSceneComponent<HeroCmp>().HeroUnit;
            if (pet != null)
                TrashMan.despawn(pet.GetController().gameObject);
            second.transform.position = hero.GetController().transform.position;
            second.gameObject.SetActive(true);            
            
            var promise = new Promise();
            promise.Complete2();
            return promise;
        }

        public IPromise2 MoveHero(Unit2 hero, Vector2 destination)
        {
            // The promise completes, and input comes back, only when the path move reports back;
            // the move starts after a 1-second wait.
            Promise promise = new Promise();
            InputCmp inputCmp = hero.GetSceneComponent<InputCmp>();
            inputCmp.EnableInput = false;

            
            Action<bool> callback = (res) =>
            {
                inputCmp.EnableInput = true;
                promise.Complete2();
               
            };
            
            StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(1f, () =>
            {
                // A single-point path walks the hero straight toward destination; the callback's
                // bool is not checked.
                hero.GetSceneComponent<MovementCmp>().AutoMoveByPath(new Vector2[] { destination }, callback);
            }   ));



            return promise;
        }

        public void OnLuckyDraw()
        {
            GameUI.Instance.gameObject.SetActive(true);
        }

        void OnWindowOpened(WindowId windowType)
        {
            // Registered on the window manager's close callback in Awake, so this zooms back to
            // the resting camera position when the hero preview window closes.
            if (windowType == WindowId.SelectHero)
            {
                _cameraCtrl.Zoom(_mainCameraPos, 1.0f, 0.3f);
            }
        }

        void ShowUIAnimToggle()
        {
            GameUI.Instance.Show(true, 0.3f);


        }

        void HideUIAnimToggle()
        {
            // Blocks prop pickups until the hide tween finishes and OnFinishHide clears the flag.
            _hideUIOnEnabled = true;
            // Called right after OpenWindow in the prop handlers, so CurrentWindow is read at that
            // point and kept from closing during the 0.3-second hide.
            WindowBase window = Singleton<WindowManager>.Instance.CurrentWindow;
            window.Closable = false;

            GameUI.Instance.Hide(true,0.3f, () => OnFinishHide(window));

        }

        public void DisableAllInteractables()
        {
            // Only trigger colliders are turned off, so props stop reacting while solid colliders
            // keep blocking movement.
            var allInteractables = transform.Find("Interactable").GetComponentsInChildren<Collider2D>();
            foreach (var item in allInteractables)
            {
                if (item.isTrigger)
                    item.enabled = false;
            }
        }


        void OnGetDropCoin(object[] data)
        {
            // The payload's first element must be a List<int> of ids; anything else, or an empty
            // list, drops nothing.
            List<int> items = data[0] as List<int>;
            if (items == null || items.Count == 0)
            {
                return;
            }

            Vector3 bornPos = _playerUnit.transform.position;
            foreach (int id in items)
            {
                // Each drop gets its own launch angle within 30 degrees of horizontal and a force
                // from 2 to 5. For example angle 0 and force 3 give (3, 0, -10).
                float randomAngle = Random.Range(-Mathf.PI / 6, Mathf.PI / 6);
                float randomForce = Random.Range(2f, 5f);
                Vector3 randomForceDir = new Vector3(Mathf.Cos(randomAngle) * randomForce, Mathf.Sin(randomAngle) * randomForce, -10f);

                // Each coin id drops as a stack count of 3.
                int count = 3;


                MapSystem.Instance2.DropItemManager.DropWeapon(id, 1, count, bornPos, randomForceDir);
                
            }
        }

        void OnGetDropItem(object[] data)
        {
            List<int> items = data[0] as List<int>;
            if (items == null || items.Count == 0)
            {
                return;
            }
            Vector3 bornPos = _playerUnit.transform.position;
            foreach (int id in items)
            {
                float randomAngle = Random.Range(-Mathf.PI / 6, Mathf.PI / 6);
                float randomForce = Random.Range(2f, 5f);
                Vector3 randomForceDir = new Vector3(Mathf.Cos(randomAngle) * randomForce, Mathf.Sin(randomAngle) * randomForce, -10f);

                // Same launch spread as the coin drop, spawning an ability pickup per id.
                MapSystem.Instance2.DropItemManager.DropAbility(bornPos, id, randomForceDir, false);
            }
        }

        void OnGetDropForge(object[] data)
        {
            List<int> items = data[0] as List<int>;
            if (items == null || items.Count == 0)
            {
                return;
            }
            Vector3 bornPos = _playerUnit.transform.position;
            foreach (int id in items)
            {
                float randomAngle = Random.Range(-Mathf.PI / 6, Mathf.PI / 6);
                float randomForce = Random.Range(2f, 5f);
                Vector3 randomForceDir = new Vector3(Mathf.Cos(randomAngle) * randomForce, Mathf.Sin(randomAngle) * randomForce, -10f);

                // Same launch spread, spawning an ornament per id.
                MapSystem.Instance2.DropItemManager.DropOrnament(bornPos, id, randomForceDir);
            }
        }

        public void ShowGetItem(List<HeroRecord> items)
        {
            // Opens the item window and hands it the record list as given.
            Singleton<WindowManager>.Instance.OpenWindow(WindowId.GetItem, WindowContainer, 0.8f).GetComponent<GetItemUI>().SetItems(items);
        }

        /// <summary>
        /// Reverses HideUIAnimToggle. Prop actions are accepted again and the window that it made
        /// unclosable can close, even when another window was opened over it during the hide.
        /// </summary>
        void OnFinishHide(WindowBase window)
        {
            // Clears the pickup block set by HideUIAnimToggle.
            _hideUIOnEnabled = false;
            window.Closable = true;

        }

        IEnumerator LoadCoinEffect()
        {


            // Half-second pause so the hero is in place before the coins start.
            yield return new WaitForSeconds(0.5f);

            Canvas superCanvas = GameUI.Instance.GetComponentInParent<Canvas>();
            Vector3 chestPoint = _playerUnit.transform.position;
            Vector2 chestPointLocal;
            // Converts the hero's world position to a point local to the game UI rect, so coins
            // created there appear over the hero.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameUI.Instance.transform.GetComponent<RectTransform>(), Camera.main.WorldToScreenPoint(chestPoint), superCanvas.worldCamera, out chestPointLocal);


            if (_shieldChestController.HasGetCoin())
            {
                Transform SortListIcon = _shieldChestController.transform.Find("ItemRoot/Canvas/Image/icon") ;

                // Eight coins spread to random points within 70 units of the hero, then each arcs
                // to the chest icon, starting 0.1 seconds after the previous one: 0.0, 0.1 up to
                // 0.7.
                for (int i = 0; i < 8; i++)
                {
                    Vector2 dir = Random.insideUnitCircle * 70;
                    Vector3 scrPos = chestPointLocal + dir;
                    GameObject coin = new GameObject();
                    coin.layer = LayerMask.NameToLayer("UI");
                    coin.transform.SetParent(GameUI.Instance.transform);
                    coin.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                    Image img = coin.AddComponent<Image>();
                    img.SetNativeSize();

                    img.sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("coin_icon", "R");
                    coin.transform.localPosition = chestPointLocal;

                    // Copied per iteration so each closure keeps its own delay.
                    float delay = i * 0.1f;
                    coin.transform.DOLocalMove(scrPos, 0.5f).OnComplete(() =>
                    {

                        // Time.time is read when the spread tween ends, so DoMove times its arc
                        // from that moment plus this coin's delay.
                        StartCoroutine(DoMove(delay, Time.time, 0.3f, scrPos, SortListIcon, coin.transform, UnityEngine.Random.value > 0.5f, superCanvas));
                        _shieldChestController.ShakeBox();


                    });
                    
                }

                // The chest refreshes its data one second after the coins start, while later coins
                // may still be in flight.
                yield return new WaitForSeconds(1f);
                _shieldChestController.UpdateData();

            }
            else
            {
                Debug.Log("normalRChestCtrl.HasGetCoin() false 2");
            }

            if (_normalChestController.HasGetCoin())
            {
                // Recomputed because the hero or camera may have moved during the first chest's
                // effect.
                chestPoint = _playerUnit.transform.position;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameUI.Instance.transform.GetComponent<RectTransform>(), Camera.main.WorldToScreenPoint(chestPoint), superCanvas.worldCamera, out chestPointLocal);
                Transform SortListIcon = _normalChestController.transform.Find("ItemRoot/Canvas/Image/icon");

                // Six coins with the "GR" sprite variant, same spread and arc as above.
                for (int i = 0; i < 6; i++)
                {
                    Vector2 dir = Random.insideUnitCircle * 70;
                    Vector3 scrPos = chestPointLocal + dir;
                    GameObject coin = new GameObject();
                    coin.layer = LayerMask.NameToLayer("UI");
                    coin.transform.SetParent(GameUI.Instance.transform);
                    coin.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                    Image img = coin.AddComponent<Image>();
                    img.SetNativeSize();

                    img.sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("coin_icon", "GR");
                    coin.transform.localPosition = chestPointLocal;

                    float delay = i * 0.1f;
                    coin.transform.DOLocalMove(scrPos, 0.5f).OnComplete(() =>
                    {

                        StartCoroutine(DoMove(delay, Time.time, 0.3f, scrPos, SortListIcon, coin.transform, UnityEngine.Random.value > 0.5f, superCanvas));
                        _normalChestController.ShakeBox();


                    });
                }

                yield return new WaitForSeconds(1f);
                _normalChestController.UpdateData();

            }


            // Medal coins are parented to the honour icon and positioned in its local space, so
            // DoEffect aims them at local zero, the icon's own origin.
            if (GameUI.Instance != null && GameUI.Instance.HasGetMedalCount())
            {
                Transform SortListIcon = GameUI.Instance.GetHonnorIcon();
                chestPoint = _playerUnit.transform.position;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(SortListIcon as RectTransform, Camera.main.WorldToScreenPoint(chestPoint), superCanvas.worldCamera, out chestPointLocal);

                for (int i = 0; i < 6; i++)
                {
                    Vector2 dir = Random.insideUnitCircle * 70;
                    Vector3 scrPos = chestPointLocal + dir;
                    GameObject coin = new GameObject();
                    coin.layer = LayerMask.NameToLayer("UI");
                    coin.transform.SetParent(SortListIcon);
                    coin.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                    Image img = coin.AddComponent<Image>();
                    img.SetNativeSize();

                    img.sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("coin_icon", "rongyao");
                    coin.transform.localPosition = chestPointLocal;

                    float delay = i * 0.1f;
                    coin.transform.DOLocalMove(scrPos, 0.5f).OnComplete(() =>
                    {
                        StartCoroutine(DoEffect(delay, Time.time, 0.3f, scrPos, SortListIcon, coin.transform, UnityEngine.Random.value > 0.5f, superCanvas));
                    });
                }

                // The honour display update is triggered 0.8 seconds after the medal coins start.
                yield return new WaitForSeconds(0.8f);
                GameUI.Instance.ShowChangeRongYao();

            }
        }



        /// <summary>
        /// Moves a coin along a quadratic Bezier from startPos to destTransform over duration after
        /// delay, then shrinks it onto the target over 0.5 seconds and destroys it.
        /// </summary>
        IEnumerator DoMove(float delay, float startTime, float duration, Vector3 startPos, Transform destTransform, Transform moveToMove, bool isRight, Canvas superCanvas)
        {
            yield return new WaitForSeconds(delay);

            RectTransform uiRect = GameUI.Instance.transform.GetComponent<RectTransform>();

            // Ends once the time passes startTime + delay + duration; the last frame's t can stay
            // just below 1, and the shrink tween then snaps the coin to the target.
            while (Time.time < startTime + delay + duration)
            {
                // The target is re-projected into UI space each frame, so the arc follows an icon
                // that moves on screen.
                Vector3 destPos = destTransform.position;

                Vector2 scrPos;

                RectTransformUtility.ScreenPointToLocalPointInRectangle(uiRect, Camera.main.WorldToScreenPoint(destPos), superCanvas.worldCamera, out scrPos);

                destPos = scrPos;

                Vector3 vecToDest = destPos - startPos;

                // The control offset is the start-to-target vector turned 90 degrees either way
                // and scaled by _arcRate. For start (0,0), target (100,0) and isRight: offset
                // (0,-50), control point (80,-50).
                Vector3 vecToDestNormal = isRight ? new Vector3(vecToDest.y * _arcRate, -vecToDest.x * _arcRate) : new Vector3(-vecToDest.y * _arcRate, vecToDest.x * _arcRate);
                Vector3 pointoffset = startPos + vecToDest * _arcHeight + vecToDestNormal;

                //计算下个点的坐标
                moveToMove.localPosition = QuadraticBezier(startPos, pointoffset, destPos, (Time.time - startTime - delay) / duration);
                yield return null;
            }

            // Each shrink update pins the coin to the target's current UI position until it is
            // destroyed.
            moveToMove.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f).OnUpdate(() =>
            {
                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(uiRect, Camera.main.WorldToScreenPoint(destTransform.position), superCanvas.worldCamera, out localPos);
                moveToMove.localPosition = localPos;
            }).OnComplete(() =>
            {
                Destroy(moveToMove.gameObject);
            });


            yield break;
        }


        IEnumerator DoEffect(float delay, float startTime, float duration, Vector3 startPos, Transform targetTransform, Transform moveTarget, bool isRight, Canvas superCanvas)
        {
            // Reparenting with world position kept makes the target's origin the arc's end.
            moveTarget.SetParent(targetTransform, true);
            yield return new WaitForSeconds(delay);


            // Local zero of the new parent, the icon's origin, is a fixed end, so the control
            // point is computed once rather than each frame.
            Vector3 destPos = Vector3.zero;
            Vector3 vecToDest = destPos - startPos;

            Vector3 vecToDestNormal = isRight ? new Vector3(vecToDest.y * _arcRate, -vecToDest.x * _arcRate) : new Vector3(-vecToDest.y * _arcRate, vecToDest.x * _arcRate);
            Vector3 pointoffset = startPos + vecToDest * _arcHeight + vecToDestNormal;


            while (Time.time < startTime + delay + duration)
            {
                //计算下个点的坐标
                moveTarget.localPosition = QuadraticBezier(startPos, pointoffset, destPos, (Time.time - startTime - delay) / duration);
                yield return null;
            }


            // While shrinking, the coin stays at the icon's origin, then it is destroyed.
            moveTarget.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f).OnUpdate(() =>
            {
                moveTarget.localPosition = Vector3.zero;
            }).OnComplete(() =>
            {
                Destroy(moveTarget.gameObject);
            });

            yield break;
        }

        /// <summary>
        /// De Casteljau form of a quadratic Bezier. For start (0,0), control (1,2), end (2,0) and t
        /// 0.5: first (0.5,1), second (1.5,1), result (1,1).
        /// </summary>
        Vector3 QuadraticBezier(Vector3 start, Vector3 control, Vector3 end, float t)
        {
            Vector3 first = (1f - t) * start + t * control;
            Vector3 second = (1f - t) * control + t * end;
            return (1f - t) * first + t * second;
        }

    }
}
