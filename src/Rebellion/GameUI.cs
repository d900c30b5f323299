/*
 * Binds the hero's in-run stats to the HUD through UnityWeld properties and turns Action, Switch
 * and Fire2 button input into attacks, charge shots, pickups and ability casts. Awake finds the
 * child panels and hooks settings and window events, and Start pulls the saved currencies, the
 * medal count and the account panel and waits for the hero to spawn. OnHeroSpawned copies each
 * stat once and subscribes to its Changed event, so the setters below only raise PropertyChanged
 * when the value really changes. Death runs in two steps, OnHeroKill then OnHeroDestroy: the first
 * settles lives and the respawn save, and the second chooses between an in-place respawn, the
 * Respawn window and game over.
 */
using System;
using System.Collections;
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using Rebellion.Item;
using Umeng;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using UnityWeld.Binding;
using JoystickMode = UnityStandardAssets.CrossPlatformInput.JoystickMode;
using UnityEngine.Advertisements;
namespace Rebellion 
{
    [Binding] // Required to tell UnityWeld to inspect this class for bindings
    public sealed class GameUI : NotifyPropertyBehavior
    {
        /// <summary>
        /// Compared with WeaponData.TriggerType of the main weapon; only on a match is the weapon's
        /// ChargeCmp linked to the charge ring, otherwise the ring's Charge is cleared.
        /// </summary>
        private const int ChargeTriggerType = 1;

        /// <summary>
        /// Set in Awake and reset to null in OnDestroy, so Instance is null before the first Awake
        /// and after this object is destroyed.
        /// </summary>
        private static GameUI _instance;
        public static GameUI Instance
        {
            get { return _instance; }
        }

        public Transform WindowContainer;
        
        /// <summary>
        /// Most setters return early on an equal value, so bound views get no PropertyChanged
        /// unless the value changed, and assigning the same number twice costs nothing.
        /// </summary>
        [Binding]
        public int Health
        {
            get { return _health; }
            set
            {
                if (_health == value)
                {
                    return;
                }
                
                _health = value;
                RaisePropertyChanged("Health");
            }
        }
        
        [Binding]
        public int MaxHealth
        {
            get { return _maxHealth; }
            set
            {
                if (_maxHealth == value)
                {
                    return;
                }
                
                _maxHealth = value;
                RaisePropertyChanged("MaxHealth");
            }
        }
        
        [Binding]
        public int Armor
        {
            get { return _armor; }
            set
            {
                if (_armor == value)
                {
                    return;
                }
                
                _armor = value;
                RaisePropertyChanged("Armor");
            }
        }
        
        [Binding]
        public int MaxArmor
        {
            get { return _maxArmor; }
            set
            {
                if (_maxArmor == value)
                {
                    return;
                }
                
                _maxArmor = value;
                RaisePropertyChanged("MaxArmor");
            }
        }
        
        /// <summary>
        /// Follows the same equality guard; OnHeroSpawned relies on it by writing 1 and then the
        /// real value so that a change event is raised even when the value is already 0.
        /// </summary>
        [Binding]
        public int ArmorTemp
        {
            get { return _armorTmp; }
            set
            {
                if (_armorTmp == value)
                {
                    return;
                }
                
                _armorTmp = value;
                RaisePropertyChanged("ArmorTemp");
            }
        }
        
        [Binding]
        public int MaxArmorTemp
        {
            get { return _maxArmorTmp; }
            set
            {
                if (_maxArmorTmp == value)
                {
                    return;
                }
                
                _maxArmorTmp = value;
                RaisePropertyChanged("MaxArmorTemp");
            }
        }
        
        [Binding]
        public int Gold
        {
            get { return _gold; }
            set
            {
                if (_gold == value)
                {
                    return;
                }
                
                _gold = value;
                RaisePropertyChanged("Gold");
            }
        }
        
        [Binding]
        public int Soul
        {
            get { return _soul; }
            set
            {
                if (_soul == value)
                {
                    return;
                }
                
                _soul = value;
                RaisePropertyChanged("Soul");
            }
        }
        
        
        [Binding]
        public int SoulPiece
        {
            get { return _soulPiece; }
            set
            {
                if (_soulPiece == value)
                {
                    return;
                }
                
                _soulPiece = value;
                RaisePropertyChanged("SoulPiece");
            }
        }

        [Binding]
        public bool ShowSoulPiece
        {
            get { return showSoulPiece; }
            set
            {
                if (showSoulPiece == value)
                {
                    return;
                }

                showSoulPiece = value;
                RaisePropertyChanged("ShowSoulPiece");
            }
        }

        [Binding]
        public float ArmorPercent
        {
            get { return _armorPercent; }
            set
            {
                if (_armorPercent == value)
                {
                    return;
                }
                
                _armorPercent = value;
                RaisePropertyChanged("ArmorPercent");
            }
        }
        
        [Binding]
        public string ArmorText
        {
            get { return _armorText; }
            set
            {
                if (_armorText == value)
                {
                    return;
                }
                
                _armorText = value;
                RaisePropertyChanged("ArmorText");
            }
        }
        
        /// <summary>
        /// Unlike the int setters, this one and the weapon, cooldown and state setters below notify
        /// on every assignment, even when the same object or value is set again.
        /// </summary>
        [Binding]
        public Sprite WeaponSprite
        {
            get { return _weaponSprite; }
            set
            {
                _weaponSprite = value;
                RaisePropertyChanged("WeaponSprite");
            }
        }
        
        [Binding]
        public WeaponItem Weapon1
        {
            get { return _weapon1; }
            set
            {
                _weapon1 = value;
                RaisePropertyChanged("Weapon1");
            }
        }
        
        [Binding]
        public WeaponItem Weapon2
        {
            get { return _weapon2; }
            set
            {
                _weapon2 = value; 
                RaisePropertyChanged("Weapon2");
            }
        }
        
        public AbilityDisplayUI AbilityDisplay
        {
            get { return _abilityDisplayUi; }
        }
        
        public OrnamentsPanel Ornaments
        {
            get { return _ornamentsPanel; }
        }
        
        /// <summary>
        /// A null icon name is ignored, so the previous icon stays bound rather than being cleared.
        /// </summary>
        [Binding]
        public string AbilityIconFile
        {
            get { return _abilityIconFile; }
            set
            {
                if (value == null)
                {
                    return;
                }
                   
                if (_abilityIconFile == value)
                {
                    return;
                }
                
                _abilityIconFile = value;
                RaisePropertyChanged("AbilityIconFile");
            }
        }

        /// <summary>
        /// Filled from the ability's CooldownStarted event through OnReload.
        /// </summary>
        [Binding]
        public float CoolDown
        {
            get { return _coolDown; }
            set
            {
                _coolDown = value;
                RaisePropertyChanged("CoolDown");
            }
        }

        /// <summary>
        /// Filled from the ability's CooldownChanged event through OnCast.
        /// </summary>
        [Binding]
        public float CoolDownTicker
        {
            get { return _coolDownTicker; }
            set
            {
                _coolDownTicker = value;
                RaisePropertyChanged("CoolDownTicker");
            }
        }

        /// <summary>
        /// Also read by Update to pick between the attack branch (Normal) and the pickup branch
        /// (Pickup).
        /// </summary>
        [Binding]
        public HeroState State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }
        
        public ChargeUI Charger
        {
            get{ return _chargeUI; }
        }

        /// <summary>
        /// Write-only; the stored component receives a mirrored Attack(0) 0.2 seconds after each
        /// attack of the main hero input, and only while it is active and enabled.
        /// </summary>
        public HeroInputCmp SecondaryHeroInput
        {
            set { _playerInputCmp = value; }
        }
        public Canvas ParentCanvas
        {
            get { return _canvas; }
            private set { _canvas = value; }
        }

        private MoveOutOfScreen[] _moveOutOfScreens;
        private int _health;
        private int _maxHealth;
        private int _armor;
        private int _maxArmor = 1;
        private int _armorTmp;
        private int _maxArmorTmp;
        private int _gold;
        private int _soul;
        private int _soulPiece;
        private bool showSoulPiece;
        private float _armorPercent;
        private string _armorText;
        private Sprite _weaponSprite;
        private WeaponItem _weapon1;
        private WeaponItem _weapon2;
        /// <summary>
        /// Set by SetGetOreWeapon to 0 when the given weapon is Weapon1, 1 when it is Weapon2 and
        /// -1 otherwise.
        /// </summary>
        private int _weaponMove = -1;
        private ChargeUI _chargeUI;
        private Image _hurtPanel;
        /// <summary>
        /// Killed in OnDestroy when it is set, so a running tween cannot touch this object
        /// afterwards.
        /// </summary>
        private Tweener delayTweener;
        private AbilityDisplayUI _abilityDisplayUi;
        private OrnamentsPanel _ornamentsPanel;
        private string _abilityIconFile;
        private float _coolDown;
        private float _coolDownTicker;
        private HeroState _state;
        /// <summary>
        /// OnPostRender fills BlurTex with a full-screen capture once the flag is true, then clears
        /// the flag; OnDestroy destroys the texture.
        /// </summary>
        private Texture2D BlurTex;
        private bool CaptureOnNextOpDGUI;
        private string flurryAdID = "UNITY_ADS_GAME_ID";

        private Joystick _joystick;
        //automatic attack btn
        private bool _actionPressed;
        /// <summary>
        /// Recorded in Awake so that switching back to the fixed joystick mode can restore the
        /// horizontal position.
        /// </summary>
        private Vector3 originalJoyPos;
        /// <summary>
        /// Cached from the main weapon's trigger type in OnHeroSpawned and OnWeaponChanged; Update
        /// uses it to choose charge or normal attack handling.
        /// </summary>
        private AttackTriggerType _triggerType;
        
        private HeroWeaponCmp _weaponCmp;
        private HeroCmp _heroCmp;
        private HeroInputCmp _heroInputCmp;
        private HeroInputCmp _playerInputCmp;
        
        //Root
        private Transform iconGold;
        private Transform goldRoot;
        private Transform soulRoot;
        private Transform ticket;
        private Transform _fullPanelGroup;
        private Text _goldTxt;
        private Text _ticketTxt;
        private GameObject panelRongyao;
        private GameObject headIconPanel;
        private GameObject weaponPanel;
        private GameObject ornamentPanel;
        /// <summary>
        /// Written in OnHeroKill and used by OnHeroDestroy and RemovePlayerDelay to respawn the
        /// hero or to fill the Respawn window.
        /// </summary>
        private DataBundle _savedMetaData;

        //Others
        private Canvas _canvas;
        private Camera _camera;
        private Transform _honourTrans;
        private TextMeshProUGUI _honourCount;
        private Image _honourBar;
        private GameObject _honorIconFull;
        private GameObject _honorIconNotFull;

        /// <summary>
        /// Static, so the medal count last shown survives when this GameUI is destroyed and a new
        /// one is made, which lets a later screen animate from the old count.
        /// </summary>
        private static int currentShowMedal;
        /// <summary>
        /// Both are captured in OnHeroKill and later passed to the daily-challenge end window or to
        /// the game-over window.
        /// </summary>
        private DailyChallengeEndUI.DailyChallengeResult dailyResult;
        private HeroLoadout heroLoadout;
        /// <summary>
        /// Looks up children by fixed hierarchy paths, so renaming or moving any of these objects
        /// makes Find return null and the following GetComponent call throws.
        /// </summary>
        private void Awake()
        {
            _instance = this;
            _moveOutOfScreens = GetComponentsInChildren<MoveOutOfScreen>();
            // The charge ring starts disabled; OnWeaponChanged disables it again after ending a
            // charge that was running.
            _chargeUI = transform.Find("BottomPanel/ActionButton/Button/Image/Charger").GetComponent<ChargeUI>();
            _chargeUI.enabled = false;

            // Removed again in OnDestroy, because WindowManager is a singleton that outlives this
            // object and would otherwise keep calling OnWindowChanged on it.
            Singleton<WindowManager>.Instance.CloseCallback += OnWindowChanged;
            _hurtPanel = transform.Find("HurtPanel").GetComponent<Image>();
            _hurtPanel.gameObject.SetActive(false);
            _joystick = transform.Find("BottomPanel/MobileJoystick").GetComponent<Joystick>();

            // Mode也是个ui设置
            _joystick.Mode = ModuleLocator.Get<GameSettings>().ControlMode;
            // Unsubscribed in OnDestroy for the same reason; OnSettingChanged reacts only to the
            // JoystickMode property.
            ModuleLocator.Get<GameSettings>().PropertyChanged += OnSettingChanged;

            originalJoyPos = _joystick.transform.position;

            goldRoot = transform.Find("TopPanel").Find("Gold").Find("Image");
            iconGold = transform.Find("TopPanel/Gold");
            soulRoot = transform.Find("TopPanel/Soul");
            _fullPanelGroup = transform.Find("TopPanel/ServerGold");
            _goldTxt = _fullPanelGroup.Find("Text").GetComponent<Text>();
            ticket = transform.Find("TopPanel/Ticket");
            _ticketTxt = ticket.Find("Text").GetComponent<Text>();
            panelRongyao = transform.Find("TopPanel/Rongyao").gameObject;
            headIconPanel = transform.Find("TopPanel/Health2").gameObject;
            weaponPanel = transform.Find("TopPanel/Weapons").gameObject;
            ornamentPanel = transform.Find("OrnamentsPanel").gameObject;
            // Requires the direct parent to hold the Canvas; ParentCanvas is null otherwise.
            ParentCanvas = transform.parent.GetComponent<Canvas>();
            
            // Passing true also finds these panels while they are inactive.
            _ornamentsPanel = GetComponentInChildren<OrnamentsPanel>(true);
            _abilityDisplayUi = GetComponentInChildren<AbilityDisplayUI>(true);
        }

        /// <summary>
        /// When true, shows the run HUD (gold icon, health head, weapons, ornaments) and hides
        /// soul, server gold, ticket and honour panel; false does the opposite. Start calls it with
        /// false when a BasementController exists.
        /// </summary>
        public void ChangeShowGoldAndSoul(bool isShow)
        {
            soulRoot.gameObject.SetActive(!isShow);
            iconGold.gameObject.SetActive(isShow);
            _fullPanelGroup.gameObject.SetActive(!isShow);
            ticket.gameObject.SetActive(!isShow);
            panelRongyao.SetActive(!isShow);
            headIconPanel.SetActive(isShow);
            weaponPanel.SetActive(isShow);
            ornamentPanel.SetActive(isShow);
            Debug.Log("ChangeShowGoldAndSoul()"+isShow.ToString());
        }

        /// <summary>
        /// Event handlers registered in Start and called once there with the saved value, so the
        /// text is correct before the first update event arrives.
        /// </summary>
        private void OnGoldUpdate(int gold) => _goldTxt.text = gold.ToString();
        private void OnTicketUpdate(int ticket) => _ticketTxt.text = ticket.ToString();

        /// <summary>
        /// Shows a translated tip beside the clicked object, arrow pointing up, under this HUD's
        /// parent.
        /// </summary>
        public void ShowTicketTip(GameObject obj)
        {
            MessageToast.Create(transform.parent, LocalizationManager.Translate("ticket_des_tip"), obj.transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
        }

        public void ShowGoldTip(GameObject obj)
        {
            MessageToast.Create(transform.parent, LocalizationManager.Translate("gold_des_tip"), obj.transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
        }
        
        public void ShowDiamondTip(GameObject obj)
        {
            MessageToast.Create(transform.parent, LocalizationManager.Translate("diamond_des_tip"), obj.transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
        }

        /// <summary>
        /// Undoes every subscription made in Awake and Start; the EventBus keys must match the
        /// Register calls exactly or the handlers stay registered.
        /// </summary>
        private void OnDestroy()
        {
            _instance = null;
            Singleton<WindowManager>.Instance.CloseCallback -= OnWindowChanged;
            EventBus.Unregister<int>("DiamondUpdate", OnDiamondUpdate);
            EventBus.Unregister<int>("GoldUpdate", OnGoldUpdate);
            EventBus.Unregister<int>("TicketUpdate", OnTicketUpdate);
            ModuleLocator.Get<GameSettings>().PropertyChanged -= OnSettingChanged;
            if (BlurTex)
            {
                Destroy(BlurTex);
            }
            if (delayTweener != null) delayTweener.Kill();
            _camera = null;
        }

        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "JoystickMode")
            {
                var mode = ModuleLocator.Get<GameSettings>().ControlMode;
                _joystick.Mode = mode;
                // Only the fixed mode resets the joystick, and only its x coordinate goes back to
                // the Awake position while y keeps its current value.
                if (mode == JoystickMode.Fixed)
                {
                    var t = _joystick.transform;
                    var pos = t.position;
                    pos.x = originalJoyPos.x;
                    t.position = pos;
                }
            }
        }

        /// <summary>
        /// Runs after every Awake, so the hero and its components already exist when OnHeroSpawned
        /// reads them.
        /// </summary>
        private void Start()
        {
            PlayerData playerData = ModuleLocator.Get<PlayerData>();
            Soul = playerData.Diamond;
            OnGoldUpdate(playerData.Gold);
            EventBus.Register<int>("DiamondUpdate", OnDiamondUpdate);
            EventBus.Register<int>("GoldUpdate", OnGoldUpdate);
            OnTicketUpdate(playerData.Ticket);
            EventBus.Register<int>("TicketUpdate", OnTicketUpdate);
            // delayed it to unit hero after all creature's awake is invoked
            UnitSpawnMgr.Instance.HeroSpawned += OnHeroSpawned;
            _camera = Camera.main;

            // A hero spawned before this subscription would never raise HeroSpawned for this
            // object, so an existing hero is bound directly.
            Unit2 hero = GameController.Instance.HeroEntity;
            if (hero != null)
            {
                OnHeroSpawned(hero);
            }

            WeaponUI wpUIPrefab = GetComponentInChildren<WeaponUI>(true);

            // Init ads.
            Advertisement.Initialize(flurryAdID);

            // The avatar loads asynchronously; the callback compares the RawImage with null, which
            // Unity also treats as true once the object has been destroyed, so a late texture is
            // dropped after the HUD is gone.
            LoginManager accountData = ModuleLocator.Get<LoginManager>();
            panelRongyao.transform.Find("name").GetComponent<Text>().text = accountData.Nickname;
            RawImage tempIcon = panelRongyao.transform.Find("head").GetComponent<RawImage>();
            accountData.LoadTexture(accountData.Avatar, (Texture2D tempTex) => {
                if( tempIcon != null ){
                    tempIcon.texture = tempTex;
                }
            });
            _honourTrans = this.panelRongyao.transform.Find("Image (4)");
            _honourCount = panelRongyao.transform.Find("count").GetComponent<TextMeshProUGUI>();
            _honourBar = panelRongyao.transform.Find("bar").GetComponent<Image>();
            _honorIconFull = panelRongyao.transform.Find("fullIcon").gameObject;
            _honorIconNotFull = panelRongyao.transform.Find("notFullIcon").gameObject;
            // Needs the honour fields found just above, so it must come after these lookups.
            RefreshMedelCount();

            // In the basement, the currency and honour panels are shown in place of the run HUD.
            if (BasementController.Instance != null)
            {
                ChangeShowGoldAndSoul(false);
            }
            
        }

        /// <summary>
        /// True while the shown medal count is below the stored one, meaning ShowChangeRongYao
        /// still has a gain to animate.
        /// </summary>
        public bool HasGetMedalCount()
        {
            int medalCount = ModuleLocator.Get<PlayerData>().Medal;
            if (currentShowMedal < medalCount)
            {
                return true;
            }
            return false;
        }

        public Transform GetHonnorIcon()
        {
            return _honourTrans;
        }

        /// <summary>
        /// Keeps the last shown count while it is nonzero and below the real count, so the gain can
        /// be animated later; otherwise it jumps to the real count and records it.
        /// </summary>
        void RefreshMedelCount()
        {
            PlayerData accountStatics = ModuleLocator.Get<PlayerData>();
            int medelCount = accountStatics.Medal;
            // Example: currentShowMedal 10 and Medal 15 shows 10; currentShowMedal 0 or 15 shows
            // 15 and sets currentShowMedal to 15.
            if(currentShowMedal != 0 && currentShowMedal < medelCount)
            {
                _honourCount.text = currentShowMedal.ToString();
                _honourBar.fillAmount = accountStatics.GetHonorProgress(currentShowMedal);
            }else{
                _honourCount.text = medelCount.ToString();
                currentShowMedal = medelCount;
                _honourBar.fillAmount = accountStatics.GetHonorProgress(medelCount);
            }
            // Exactly one of the two icons is active: the full icon at a fill of 1 or more, the
            // other below 1.
            _honorIconNotFull.SetActive(_honourBar.fillAmount < 1);
            _honorIconFull.SetActive(_honourBar.fillAmount >= 1);
        }

        /// <summary>
        /// Counts the display up from currentShowMedal to the stored medal count over one second,
        /// moving the bar and icons along with it; currentShowMedal itself is left unchanged.
        /// </summary>
        public void ShowChangeRongYao()
        {
            PlayerData accountStatics = ModuleLocator.Get<PlayerData>();
            int medelCount = accountStatics.Medal;
            int offset = medelCount - currentShowMedal;
            float percent = 0;
            // Tweens a captured local from 0 to 1 over 1 second; each update rebuilds the shown
            // number from that fraction.
            DOTween.To(() => percent, (x) => percent = x, 1f, 1f).onUpdate += () =>
            {
                // Example: shown 10, stored 15, offset 5; at percent 0.5, FloorToInt(2.5) gives
                // 12, and at 1 it shows 15. A negative offset counts down the same way.
                int showValue = GameUI.currentShowMedal + Mathf.FloorToInt(offset * percent);
                _honourCount.text = showValue.ToString();
                _honourBar.fillAmount = accountStatics.GetHonorProgress(showValue);
                _honorIconNotFull.SetActive(_honourBar.fillAmount < 1);
                _honorIconFull.SetActive(_honourBar.fillAmount >= 1);
            };
        }

        void OnDiamondUpdate(int diamond)
        {
            Soul = diamond;
        }

        /// <summary>
        /// Opens the window under the basement's container, so this needs
        /// BasementController.Instance to exist.
        /// </summary>
        public void OnClickRongYao()
        {
            Singleton<WindowManager>.Instance.OpenWindow(WindowId.RongYao, BasementController.Instance.WindowContainer, 0.8f);
        }

        /// <summary>
        /// Copies each stat of the new hero into the bound properties and subscribes to its change
        /// events. Each respawn calls this again for the new unit.
        /// </summary>
        void OnHeroSpawned(Unit2 unit)
        {
            UnitController spawnedHero = unit.GetController();
            DeathComponent dieCmp = spawnedHero.GetComponent<DeathComponent>();
            // Destroyed gets two handlers from this method: this one clears the weapon and
            // ornament bindings, and OnHeroDestroy, added at the end, decides between respawn and
            // game over.
            dieCmp.Destroyed += OnUnitBeforeDestroyed;
            
            _heroCmp = spawnedHero.GetComponent<HeroCmp>();
            _heroInputCmp = spawnedHero.GetComponent<HeroInputCmp>();
            Health2 healthCmp = unit.FindComponent<Health2>();
            MaxHealth = healthCmp.Max;
            Health = healthCmp.Current;
            healthCmp.Changed += OnHeroHealthChanged;
            // Armor
            ArmorStats armorCmp = unit.FindComponent<ArmorStats>();
            MaxArmor = armorCmp.MaxArmor;
            Armor = armorCmp.ArmorValue;
            armorCmp.Changed += HanldeOnArmorChanged;
            // Temporary armor
            ArmorTempStats armorTempCmp = unit.FindComponent<ArmorTempStats>();
            // Each spawn resets the temporary armor to a maximum of 10 and a value of 0 on the
            // component itself before copying it.
            armorTempCmp.MaxTempArmor = 10;
            armorTempCmp.TempArmorValue = 0;
            MaxArmorTemp = armorTempCmp.MaxTempArmor;
            // Writing 1 and then the real value makes sure ArmorTemp raises a change event even
            // when the bound value was already 0.
            ArmorTemp = 1;
            ArmorTemp = armorTempCmp.TempArmorValue;
            armorTempCmp.Changed += OnHeroTempArmorChanged;

            GoldStat goldCmp = unit.FindComponent<GoldStat>();
            Gold = goldCmp.Value;
            goldCmp.Changed += OnHeroGoldChanged;

            NotifyingStat2 soulPieceCmp = unit.FindComponent<NotifyingStat2>();
            SoulPiece = soulPieceCmp.Value;
            soulPieceCmp.Changed += OnHeroSoulPieceChanged;

            HeroWeaponCmp weaponCmp = spawnedHero.GetComponent<HeroWeaponCmp>();
            _weaponCmp = weaponCmp;
            // Weapon1 is equipped slot 0 and Weapon2 is backpack slot 0.
            Weapon1 = weaponCmp.GetWeapon(0);
            Weapon2 = weaponCmp.GetBackpackWeapon(0);
            
            WeaponItem tempWeapon = weaponCmp.GetWeapon(0);
            if (tempWeapon != null)
            {
                // The weapon's controller is looked up by instance id so its ChargeCmp can drive
                // the charge ring.
                if (tempWeapon.WeaponData.TriggerType == ChargeTriggerType)
                {
                    ChargeCmp chargeCmp =
                        Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(tempWeapon.InstanceId).GetComponent<ChargeCmp>();
                    _chargeUI.Charge = chargeCmp;
                }
                else
                {
                    _chargeUI.Charge = null;
                }
            }

            // Both changing and removing a weapon go to OnWeaponChanged, which reads the slots
            // again instead of trusting its argument.
            weaponCmp.OnWeaponChanged += OnWeaponChanged;
            weaponCmp.OnWeaponRemoved += OnWeaponChanged;
            
            if (tempWeapon != null)
            {
                // The numeric trigger type is cast directly, so the AttackTriggerType values must
                // match the numbers in the weapon data.
                _triggerType = (AttackTriggerType) tempWeapon.WeaponData.TriggerType;
                WeaponSprite = AssetBundleManager.LoadAsset<Sprite>(tempWeapon.WeaponData.Texture);
            }
            else
            {
                WeaponSprite = null;
            }

            // Without a primary ability, the icon and cooldown properties keep their last values.
            AbilityCmp abilityCmp = spawnedHero.GetComponent<AbilityCmp>();
            Ability3 abilityTemplate = abilityCmp.PrimaryAbility;
            if (abilityTemplate != null)
            {
                AbilityIconFile = abilityTemplate.Texture;
                abilityTemplate.CooldownStarted += OnReload;
                abilityTemplate.CooldownChanged += OnCast;
            }

            // Pickup state changes feed State, damage drives the hurt flash, and dying and
            // destruction run the two death steps.
            spawnedHero.GetComponent<HeroCmp>().PickupStateChanged += OnStateChanged;
            spawnedHero.GetComponent<HurtBaseCmp>().AfterDamage += OnHurt;
            dieCmp.Dying += OnHeroKill;
            dieCmp.Destroyed += OnHeroDestroy;
        }

        /// <summary>
        /// Reads both slots again from the weapon component, so the argument is ignored; the charge
        /// link, trigger type and sprite always follow the current main weapon.
        /// </summary>
        private void OnWeaponChanged(WeaponItem w)
        {
            WeaponItem mainWeapon = _weaponCmp.GetWeapon(0);
            if (mainWeapon != null)
            {
                if (mainWeapon.WeaponData.TriggerType == ChargeTriggerType)
                {
                    ChargeCmp chargeCmp =
                        Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(mainWeapon.InstanceId).GetComponent<ChargeCmp>();
                    _chargeUI.Charge = chargeCmp;
                }
                else
                {
                    _chargeUI.Charge = null;
                }
                _triggerType = (AttackTriggerType) mainWeapon.WeaponData.TriggerType;
                WeaponSprite = AssetBundleManager.LoadAsset<Sprite>(mainWeapon.WeaponData.Texture);
            }
            else
            {
                WeaponSprite = null;
            }
            // Any charge in progress belongs to the previous weapon, so it is ended and the ring
            // disabled.
            if (_chargeUI.enabled)
            {
                _chargeUI.End();
                _chargeUI.enabled = false;
            }

            var weapon2 = _weaponCmp.GetBackpackWeapon(0);
            Weapon1 = mainWeapon;
            Weapon2 = weapon2;
        }

        /// <summary>
        /// Polled every frame. Switching is blocked while a charge is running; in the Normal state
        /// attacks depend on the weapon's trigger type and the customAttack flags, and in the
        /// Pickup state Action picks up instead.
        /// </summary>
        void Update()
        {
            if (CrossPlatformInputManager.GetButtonDown("Switch"))
            {
                if(!_chargeUI.IsCharging)
                    _heroInputCmp.SwitchWeapon();
            }

            if (CrossPlatformInputManager.GetButtonDown("Fire2"))
            {
                _heroInputCmp.CastActiveAbility();
            }
            // Returning early from this block also skips any later handling in the same frame.
            if (State == HeroState.Normal)
            {
                if (CrossPlatformInputManager.GetButtonDown("Action"))
                {
                    _actionPressed = true;
                }
                
                // Until Action has been pressed in this state, holding Action does nothing, so a
                // press carried over from pickup or a window cannot fire.
                if (!_actionPressed)
                {
                    return;
                }
                
                // In this mode, GameController.inAttacking follows the press and release of
                // Action.
                if(GameController.customAttack)
                {
                    // Charge weapons: a press locks pickup and starts charging if there is ammo,
                    // holding restarts a charge that is not running, and release unlocks pickup
                    // and attacks only when End reports a completed charge.
                    if (_triggerType == AttackTriggerType.Charge)
                    {
                        if (CrossPlatformInputManager.GetButtonDown("Action"))
                        {
                            _heroCmp.IsPickupLocked = true;
                            // With zero ammo, the press still locks pickup but no charge starts,
                            // and handling falls through.
                            if (_heroCmp.GetAmmoPercent() > 0.0f){
                                _chargeUI.Begin();
                                GameController.inAttacking = true;
                                return;
                            }
                        }
                        else if (CrossPlatformInputManager.GetButton("Action"))
                        {
                            if (_heroCmp.GetAmmoPercent() > 0.0f && !_chargeUI.IsCharging)
                            {
                                _chargeUI.Begin();
                                return;
                            }
                        }
                        else if (CrossPlatformInputManager.GetButtonUp("Action"))
                        {
                            _heroCmp.IsPickupLocked = false;
                            GameController.inAttacking = false;
                            // When End returns false, no attack is made on this release.
                            if (!_chargeUI.End()) return;
                            _heroInputCmp.Attack(0);
                            // The mirrored attack on the second input runs 0.2 seconds later
                            // through WaitAndDo.
                            if (_playerInputCmp && _playerInputCmp.isActiveAndEnabled)
                                StartCoroutine(WaitAndDo(0.2f, AttackMethod1making));
                            return;
                        }
                    }
                    else
                    {
                        // Without directional attacks, the weapon fires on every frame Action is
                        // held; with them, it fires once on release.
                        if (CrossPlatformInputManager.GetButton("Action"))
                        {
                            GameController.inAttacking = true;
                            if (!GameController.enableAttackDir)
                            {
                                _heroInputCmp.Attack(0);
                                if (_playerInputCmp && _playerInputCmp.isActiveAndEnabled)
                                    StartCoroutine(WaitAndDo(0.2f, AttackMethod1));
                            }
                        }

                        if (CrossPlatformInputManager.GetButtonUp("Action"))
                        {
                            GameController.inAttacking = false;
                            if (GameController.enableAttackDir)
                            {
                                _heroInputCmp.Attack(0);
                                if (_playerInputCmp && _playerInputCmp.isActiveAndEnabled)
                                    StartCoroutine(WaitAndDo(0.2f, AttackMethod1_Button));
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // The charge handling matches the customAttack branch but leaves
                    // GameController.inAttacking untouched.
                    if (_triggerType == AttackTriggerType.Charge)
                    {
                        if (CrossPlatformInputManager.GetButtonDown("Action"))
                        {
                            _heroCmp.IsPickupLocked = true;
                            if (_heroCmp.GetAmmoPercent() > 0.0f){
                                _chargeUI.Begin();
                                return;
                            }
                        }
                        else if (CrossPlatformInputManager.GetButton("Action"))
                        {
                            if (_heroCmp.GetAmmoPercent() > 0.0f && !_chargeUI.IsCharging)
                            {
                                _chargeUI.Begin();
                                return;
                            }
                        }
                        else if (CrossPlatformInputManager.GetButtonUp("Action"))
                        {
                            _heroCmp.IsPickupLocked = false;
                            if (!_chargeUI.End()) return;
                            _heroInputCmp.Attack(0);
                            if (_playerInputCmp && _playerInputCmp.isActiveAndEnabled)
                                StartCoroutine(WaitAndDo(0.2f, AttackMethod1_SG));
                            return;
                        }
                    }
                    else
                    {
                        // Fires on every frame Action is held, each time also scheduling a
                        // mirrored attack 0.2 seconds later.
                        if (CrossPlatformInputManager.GetButton("Action"))
                        {
                            _heroInputCmp.Attack(0);
                            if (_playerInputCmp && _playerInputCmp.isActiveAndEnabled)
                                StartCoroutine(WaitAndDo(0.2f, AttackMethod1_SGSW));
                        }
                    }
                }
            }
            else if (State == HeroState.Pickup)
            {
                // Entering pickup clears the press flag, so after pickup a new press is needed
                // before attacks resume.
                _actionPressed = false;
                GameController.inAttacking = false;
                if (CrossPlatformInputManager.GetButtonDown("Action"))
                {
                    _heroInputCmp.Pickup();
                    return;
                }

                // A charge still running when the hero enters pickup is ended without an attack.
                if (_chargeUI.IsCharging)
                {
                    _chargeUI.End();
                    return;
                }
            }
        }

        public void OnAbilityClicked()
        {
            _heroInputCmp.CastActiveAbility();            
        }

        /// <summary>
        /// With hide true, every MoveOutOfScreen slides out, and only the first one carries the
        /// callback that deactivates this object and then runs func; with no MoveOutOfScreen
        /// children, neither happens.
        /// </summary>
        public void Hide(bool hide, float duration = 0.3f, Action func = null)
        {
            if (hide)
            {
                for (int i = 0; i < _moveOutOfScreens.Length; i++)
                {
                    MoveOutOfScreen moveOutOfScreen = _moveOutOfScreens[i];
                    if (i == 0)
                    {
                        moveOutOfScreen.Hide(true, duration, () =>
                        {
                            gameObject.SetActive(false);
                            if (func != null)
                            {
                                func();
                            }
                        });

                    }
                    else
                    {
                        moveOutOfScreen.Hide(true, duration, null);
                    }
                }
            }
            else
            {
                // With hide false, every panel gets Hide(false) at a fixed 0.3 seconds, and the
                // object is deactivated at once, not after the tween.
                for (int i = 0; i < _moveOutOfScreens.Length; i++)
                {
                    _moveOutOfScreens[i].Hide(false, 0.3f, null);
                }
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Closing any window except SelectHero brings the HUD back.
        /// </summary>
        void OnWindowChanged(WindowId windowType)
        {
            if (windowType != WindowId.SelectHero)
            {
                Show(true);
            }
        }

        /// <summary>
        /// Activates the object first, because tweens and coroutines on an inactive GameObject
        /// would not run.
        /// </summary>
        public void Show(bool visible, float duration = 0.3f)
        {
            gameObject.SetActive(true);
            foreach (MoveOutOfScreen moveOutOfScreen in _moveOutOfScreens)
            {
                moveOutOfScreen.Show(visible, duration);
            }
        }

        /// <summary>
        /// The pause window opens only after the HUD has slid out, through the callback of the
        /// first MoveOutOfScreen.
        /// </summary>
        public void OnPauseClicked()
        {
            Hide(true, 0.3f, OnClickHostPause);
        }

        /// <summary>
        /// First death step: records the result, uses up a life, and builds the save the next hero
        /// respawns from. OnHeroDestroy reads RemainingLife and _savedMetaData afterwards.
        /// </summary>
        private void OnHeroKill(Unit2 hero)
        {
            dailyResult = DailyChallengeEndUI.GetHeroData(hero, false);
            heroLoadout = HeroLoadout.FromHeroData(hero);
            ModuleLocator.Get<CollectionManager>().TrackAction27();

            // Example: 2 lives become 1; with a HeroRespawn status it goes back to 2 below.
            GameController.Instance.DeathCount++;
            GameController.Instance.RemainingLife--;
            Debug.Log("Hero dead,");

            var heroCmp = hero.GetSceneComponent<HeroCmp>();
            var hasRevive = false;
            var weaponCmp = heroCmp.GetComponent<HeroWeaponCmp>();
            //check if has anything can revive the player
            if (hero.HasStatus(UnitState2.HeroRespawn))
            {
                // Each ornament whose Slot equals GameConfig.ConfigInt12 is destroyed whole, its
                // full Items.Count, and a single life is given back however many there were.
                hasRevive = true;
                Inventory[] ornaments = weaponCmp.GetOrnaments();
                for (int i = 0; i < ornaments.Length; i++)
                {
                    var skillOrnamentData = ornaments[i];
                    if (null == skillOrnamentData || skillOrnamentData.Slot != GameConfig.ConfigInt12)
                    {
                        continue;
                    }

                    weaponCmp.DestoryOrnament(i, skillOrnamentData.Items.Count);
                }
            }
            
            if (hasRevive)      // has take the life's godness ornament, give an additional life
            {
                GameController.Instance.RemainingLife++;
            }
           
            
            // When no life is left, the stored run save is deleted and a daily challenge is ended
            // as failed.
            if (GameController.Instance.RemainingLife == 0)
            {
                ClearData();
                if (GameController.Instance.GameMode == GameMode.Daily)
                {
                    GameController.Instance.OnFinishDailyChallenge(false);
                    GameController.Instance.DailyChallenge.DeactivateChallenges();
                }
            }
            
            // The respawn save comes from the dying hero with health and armor refilled to their
            // maximums; a revive then lowers the health written to preHealth to 1.
            _savedMetaData = heroCmp.GetSave();
            weaponCmp.DestoryOrnament();
            _savedMetaData.preHealth     = hero.FindComponent<Health2>().Max;
            _savedMetaData.health        = hero.FindComponent<Health2>().Max;
            _savedMetaData.maxArmor      = hero.FindComponent<ArmorStats>().MaxArmor;
            _savedMetaData.armor         = hero.FindComponent<ArmorStats>().MaxArmor;
            if (hasRevive) // has take the life's godness ornament, give an additional life
            {
               _savedMetaData.preHealth  = 1;
               
            }
            Debug.Log("Remaining Life: " + GameController.Instance.RemainingLife);
            Hide(false);
            // Releases the virtual Action button so a held attack does not carry over into the
            // respawned hero or a window.
            CrossPlatformInputManager.SetButtonUp("Action");
            Singleton<SoundManager>.Instance.PlayThrottled(9040, heroCmp.transform.position, false);
        }

        /// <summary>
        /// Deletes the meta save of the current run through GameManager.
        /// </summary>
        public void ClearData()
        {
            GameManager.Instance.GetGameSave().DeleteMetaSaveData();
        }

        /// <summary>
        /// Second death step, run on Destroyed. Zero lives means game over; more than one life, or
        /// locked map doors, means an in-place respawn; exactly one life with unlocked doors opens
        /// the Respawn window.
        /// </summary>
        private void OnHeroDestroy(Unit2 hero)
        {
            HeroCmp heroCmp = hero.GetSceneComponent<HeroCmp>();
            Unit2 heroSetting = heroCmp.HeroUnit;
            Vector3 heroPos = heroCmp.transform.position;
            // The screenshot is taken before any window opens over the scene.
            CameraController.Instance.GrabScreenshot();
            Debug.Log("Hero destroyed");
            
            if (GameController.Instance.RemainingLife == 0)
            {
                // Reports the failed level as chapter and region joined by a dash, for example
                // "2-3".
                UmengTracker.FailLevel(MapSystem.Instance2.ChapterIndex.ToString() + "-" + MapSystem.Instance2.RegionIndex);
                // Cleared first so that the ShowGameOver calls below are allowed to open the
                // window.
                _bShowGameOverUI = false;
                // Both paths open game over at once; when the ad finishes later, HandleShowResult
                // calls ShowGameOver again, and the _bShowGameOverUI guard turns that call into a
                // no-op.
                if(GameController.Instance.SkipCameraPan)
                {
                    ShowGivenADVideo();
                    ShowGameOver();
                }
                else
                {
                    Debug.Log("not ShowAds");
                    ShowGameOver();
                }
                
                return;
            }
            Debug.Log("Remaining Life: " + GameController.Instance.RemainingLife);
            // Example: 3 lives goes to the delayed respawn; 1 life with LockMapDoors false goes to
            // the Respawn window below.
            if (GameController.Instance.RemainingLife > 1 || GameController.Instance.LockMapDoors)
            {
                Show(false);
                //延迟n秒
                StartCoroutine(RemovePlayerDelay(heroPos, heroSetting));
                return;
            }
            // can't resurrect
            Hide(true, 0.3f, () =>
            {
                // Time is frozen while the window is open, and doors are locked, so the next death
                // with one life left respawns in place instead.
                Time.timeScale = 0;
                var ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.Respawn, WindowContainer, 0.8f).GetComponent<RespawnUI>();
                ui.SetSave(_savedMetaData, heroSetting, heroPos);
                ui.SetHero(hero);
                GameController.Instance.LockMapDoors = true;
            });
        }

        /// <summary>
        /// Lets a later ShowGameOver open the window again.
        /// </summary>
        public void ResetHasShowGameOverUI()
        {
            _bShowGameOverUI = false;
        }

        /// <summary>
        /// Respawns the hero from _savedMetaData at the death position after 0.1 seconds, restores
        /// its HeroUnit, points the camera at it, and gives it Undead for 3 seconds.
        /// </summary>
        private IEnumerator RemovePlayerDelay(Vector3 heroPos, Unit2 heroSetting)
        {
            yield return new WaitForSeconds(0.1f);
            var c = UnitSpawnMgr.Instance.SpawnHero(_savedMetaData, heroPos, true);
            HeroCmp heroCmp = c.GetComponent<HeroCmp>();
            heroCmp.HeroUnit = heroSetting;

            _camera.GetComponent<CameraController>().FollowTarget = heroCmp.CameraLookAt;

            // CoDestroyData removes Undead again after 3 seconds; WaitForSeconds uses scaled time,
            // so a paused game extends this.
            c.Data.AddStatus(UnitState2.Undead);
            StartCoroutine(CoDestroyData(c.Data));
            //隐藏UI
            Show(false);
        }

        private IEnumerator CoDestroyData(Unit2 hero)
        {
            yield return new WaitForSeconds(3.0f);
            hero.RemoveStatus(UnitState2.Undead);
        }
        
        /// <summary>
        /// Returns true only when the rewarded video could be shown; otherwise it shows a
        /// translated popup and returns false.
        /// </summary>
        bool ShowGivenADVideo()
        {
            if (Advertisement.IsReady("rewardedVideo"))
            {
                var options = new ShowOptions { resultCallback = HandleShowResult };
                Advertisement.Show("rewardedVideo", options);
                return true;
            }
            else
            {
                Debug.Log("ad video not ready");
                Popup.Create(LocalizationManager.Translate("tips_ad_notready"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return false;
            }
        }

        /// <summary>
        /// Only a finished ad leads to ShowGameOver; a skipped ad does nothing, and a failed ad
        /// shows a popup.
        /// </summary>
        private void HandleShowResult(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    Debug.Log("The ad was successfully shown.");
                    ShowGameOver();
                    break;
                case ShowResult.Skipped:
                    Debug.Log("The ad was skipped before reaching the end.");
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    Popup.Create(LocalizationManager.Translate("tips_ad_fail"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                    break;
            }
        }
        
        private bool _bShowGameOverUI = false;
        /// <summary>
        /// Guarded by _bShowGameOverUI so one death opens only one end window. Daily mode gets the
        /// challenge end window, and other modes get the game-over window, filled once its
        /// DelayStartEvent fires.
        /// </summary>
        public void ShowGameOver()
        {
            if (_bShowGameOverUI)
                return;
            
            _bShowGameOverUI = true;
            Debug.Log("ShowGameOver()");

            // Boss message canvases are unloaded before the end window opens.
            UnitSpawnMgr.Instance.UnloadBossMessageCanvas();

            if (GameController.Instance.GameMode == GameMode.Daily)
            {
                //daily challenge
                var ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.DailyChallengeEnd, transform.parent, 0.8f)
                    .GetComponent<DailyChallengeEndUI>();
                ui.Init(dailyResult, heroLoadout);
            }
            else
            {
                var ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.GameOver, transform.parent, 0.8f).GetComponent<GameOverUI>();
                ui.DelayStartEvent += () =>
                {
                    MapSystem mapData = MapSystem.Instance2;
                    ui.SetPassedLevel(mapData.ChapterIndex, mapData.RegionIndex);
                    ui.SetHero(dailyResult);
                };
            }
            Instance.Hide(false);
        }

        //通关界面
        public void ShowGamePass()
        {
            // Hide(false) deactivates this object at once, so the delayed coroutine is started on
            // GameController, whose coroutines keep running.
            Instance.Hide(false);

            GameController.Instance.StartCoroutine(WaitAndDisplayGameOverUI());

            ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.TotalPlayedTimes, 1L);
        }

        /// <summary>
        /// Waits 7 seconds of scaled time, then opens the game-over window marked as a pass, with
        /// level and hero data filled on DelayStartEvent.
        /// </summary>
        private IEnumerator WaitAndDisplayGameOverUI()
        {
            yield return new WaitForSeconds(7f);
            var ui = Singleton<WindowManager>.Instance.OpenWindow(WindowId.GameOver, transform.parent, 0.8f);
            var uiCpn = ui.GetComponent<GameOverUI>();

            uiCpn.isGamePass = true;
            uiCpn.DelayStartEvent += () =>
            {
                MapSystem mapData = MapSystem.Instance2;
                uiCpn.SetPassedLevel(mapData.ChapterIndex, mapData.RegionIndex);
                uiCpn.SetHero(dailyResult);
            };
        }
        
        /// <summary>
        /// Copies the whole screen into an RGB24 texture once when CaptureOnNextOpDGUI is set, then
        /// clears the flag so later frames are not read.
        /// </summary>
        private void OnPostRender()
        {
            if(CaptureOnNextOpDGUI) {
                var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
                tex.Apply();
                BlurTex = tex;
                CaptureOnNextOpDGUI = false;
            }
        }

        /// <summary>
        /// Compares references, so only the exact WeaponItem objects bound as Weapon1 or Weapon2
        /// match.
        /// </summary>
        public void SetGetOreWeapon(WeaponItem it)
        {
            if (it == _weapon1)
            {
                _weaponMove = 0;
            }else if (it == _weapon2)
            {
                _weaponMove = 1;
            }
            else
            {
                _weaponMove = -1;
            }
        }

        /// <summary>
        /// On pause only: does nothing if the Pause window is already the current one or the hero
        /// check fails; otherwise it freezes time and opens the Pause window in Boss and Normal
        /// chapters.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                WindowBase wb = Singleton<WindowManager>.Instance.CurrentWindow;
                if (wb != null && wb.WindowType == WindowId.Pause)
                {
                    Debug.Log("Paused already");
                    return;
                }
                Unit2 hero = GameController.Instance.HeroEntity;
                if (hero == null || hero.IsActive)
                {
                    Debug.Log("Hero is dead");
                    return;
                }
                ChapterType chapterType = MapSystem.Instance2.CurChapterType(GameController.Instance.GameMode);
                if (chapterType == ChapterType.Boss || chapterType == ChapterType.Normal)
                {
                    Time.timeScale = 0;
                    Singleton<WindowManager>.Instance.OpenWindow(WindowId.Pause, WindowContainer, 0.8f)
                        .GetComponent<PauseWindow>()
                        .SetHero(hero);
                }
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so with Time.timeScale at 0 the action waits until time
        /// runs again.
        /// </summary>
        IEnumerator WaitAndDo(float seconds, Action act)
        {
            yield return new WaitForSeconds(seconds);
            act();
        }

        /// <summary>
        /// Listed in the Inspector context menu, so it can be run by hand in the editor.
        /// </summary>
        [ContextMenu("Test")]
        void TestDaily()
        {
            Singleton<NpcChoicePool>.Instance.GetModeDataByTypeWeapon(1, ItemQuality.golden, 4);
        }

        #region Button callback

        /// <summary>
        /// The five callbacks below are identical: each checks the second input again, because it
        /// may have been disabled during the 0.2 second delay.
        /// </summary>
        private void AttackMethod1()
        {
            if (_playerInputCmp != null  && _playerInputCmp.isActiveAndEnabled)
            {
                _playerInputCmp.Attack(0);
            }
        }

        private void AttackMethod1_SG()
        {
            if (_playerInputCmp != null && _playerInputCmp.isActiveAndEnabled)
            {
                _playerInputCmp.Attack(0);
            }
        }

        private void AttackMethod1_SGSW()
        {
            if (_playerInputCmp != null && _playerInputCmp.isActiveAndEnabled)
            {
                _playerInputCmp.Attack(0);
            }
        }

        private void AttackMethod1making()
        {
            if (_playerInputCmp != null && _playerInputCmp.isActiveAndEnabled)
            {
                _playerInputCmp.Attack(0);
            }
        }

        private void AttackMethod1_Button()
        {
            if (_playerInputCmp != null && _playerInputCmp.isActiveAndEnabled)
            {
                _playerInputCmp.Attack(0);
            }
        }

        /// <summary>
        /// Called on the hero's Destroyed event, so the bound weapons and ornament panel do not
        /// keep showing the destroyed hero's items.
        /// </summary>
        private void OnUnitBeforeDestroyed(Unit2 hero)
        {
            Weapon1 = null;
            Weapon2 = null;
            _ornamentsPanel.Clear();
        }

        /// <summary>
        /// Despite its name, the parameter is the hero's Health2 stat, cast back to read Max and
        /// Current.
        /// </summary>
        private void OnHeroHealthChanged(StatBase armor)
        {
            MaxHealth = (armor as Health2).Max;
            Health = (armor as Health2).Current;
        }
        
        private void HanldeOnArmorChanged(StatBase armor)
        {
            ArmorStats stats = armor as ArmorStats;
            MaxArmor = stats.MaxArmor;
            Armor = stats.ArmorValue;
        }
        
        private void OnHeroTempArmorChanged(StatBase armor)
        {
            ArmorTempStats stats = armor as ArmorTempStats;
            MaxArmorTemp = stats.MaxTempArmor;
            ArmorTemp = stats.TempArmorValue;
        }

        private void OnHeroGoldChanged(StatBase gold)
        {
            Gold = (gold as GoldStat).Value;
        }
        
        private void OnHeroSoulPieceChanged(StatBase soulPiece)
        {
            SoulPiece = (soulPiece as NotifyingStat2).Value;
        }

        /// <summary>
        /// Both cooldown handlers pass the ability's value straight through; their range comes from
        /// the ability events.
        /// </summary>
        private void OnReload(float percent)
        {
            CoolDown = percent;
        }

        private void OnCast(float percent)
        {
            CoolDownTicker = percent;
        }

        private void OnStateChanged(HeroState state)
        {
            State = state;
        }

        /// <summary>
        /// Shakes the camera and fades the red-tinted hurt panel from white to transparent over 3
        /// seconds, then hides it.
        /// </summary>
        private void OnHurt(Unit2 invoker, DamageInfo ec_info)
        {
            CameraController.Instance.Shake(2.0f, 0f, 2f, 0.15f, CameraController.ShakeType.Rotation);
            _hurtPanel.gameObject.SetActive(true);
            _hurtPanel.color = Color.white;
            // Stops the previous fade so each hit restarts the full 3 second flash instead of
            // stacking tweens.
            _hurtPanel.DOKill();
            _hurtPanel.DOColor(new Color(1, 1, 1, 0), 3f).SetEase(Ease.Linear).OnComplete(() =>
            {
                _hurtPanel.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Runs after Hide has slid the HUD out; time is frozen before the pause window opens.
        /// </summary>
        private void OnClickHostPause()
        {
            Time.timeScale = 0;
            // Releases the virtual Action button so no held attack resumes when the game
            // continues.
            CrossPlatformInputManager.SetButtonUp("Action");
            Singleton<WindowManager>.Instance
                .OpenWindow(WindowId.Pause, WindowContainer, 0.8f)
                .GetComponent<PauseWindow>()
                .SetHero(GameController.Instance.HeroEntity);
        }
        #endregion
    }
}
