/*
 * Drives a hero detail window whose bound properties (name, stats, prices, sprites) reach the UI
 * through RaisePropertyChanged2. SetHero stores the runtime hero record and fills text from static
 * config. It then calls Refresh to work out level-based stats, upgrade cost, part progress and
 * passive ability rows, and SetupButtonsState to choose which buttons and panels are visible.
 * Button handlers select the hero, upgrade it with gold and parts, unlock it with diamonds, or
 * play a rewarded ad to try a locked hero. An upgrade sets isTryToUpgrade before the next Refresh,
 * so that pass plays Spine highlight animations whose completion callbacks hide them again; Awake
 * must run before SetHero because it resolves every child reference by path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KVLib;
using KVLib.Storage;
using UnityEngine.Advertisements;
using AttributeAnnotation;
using UnityWeld.Binding;
using TMPro;
using Rebellion.AssetBundles;
using Spine.Unity;
using Spine;

namespace Rebellion
{
    /// <summary>
    /// UnityWeld's Binding attribute exposes this class and its marked properties to view bindings,
    /// which is why each setter raises a change notification by property name.
    /// </summary>
    [Binding]
    public sealed class SelectHeroWindow : NotifyPropertyWindow
    {
        /// <summary>
        /// Runtime record of the hero being shown, set by SetHero. Refresh, SetupButtonsState and
        /// every click handler read it, so they rely on SetHero having run with a non-null hero.
        /// </summary>
        HeroData2 mHeroData;
        /// <summary>
        /// Static table shared by every instance of the window, mapping hero id to the number
        /// formatted into the try button's condition text. Awake fills it only while it is empty.
        /// </summary>
        private static Dictionary<int,int> HEROTRY_GEM_DEF = new Dictionary<int, int>();

        private string mHeroName;
        [Binding]
        public string HeroName
        {
            get
            {
                return mHeroName;
            }
            set
            {
                // Unlike the stat setters below, this setter has no equality check, so assigning
                // the same name still raises a notification.
                mHeroName = value;
                RaisePropertyChanged2("HeroName");
            }
        }

        private string mHeroNick;
        [Binding]
        public string HeroNick
        {
            get
            {
                return mHeroNick;
            }
            set
            {
                mHeroNick = value;
                RaisePropertyChanged2("HeroNick");
            }
        }

        private int mLv;
        [Binding]
        public int HeroLevel
        {
            get
            {
                return mLv;
            }
            set
            {
                mLv = value;
                RaisePropertyChanged2("HeroLevel");

                // The level bar fill is level / ConfigInt02, and the casts keep this from becoming
                // integer division. For example, level 5 with a cap of 10 gives 0.5, so the slider
                // x is -295 + 580 * 0.5 = -5. Level 0 puts the slider at -295 and a full bar puts
                // it at 285.
                float scale = (float)mLv/(float)GameConfig.ConfigInt02;
                // The bar references are resolved in Awake, so a value assigned before then is
                // stored and notified but does not move the bar.
                if(imgLevel!=null)
                    imgLevel.fillAmount = scale;
                if (transImgLvbarSlide != null) {
                    transImgLvbarSlide.localPosition = new Vector3(-295f + 580f * scale, 0f, 0f);
                }
            }
        }

        private int mHealth;
        [Binding]
        public int Health
        {
            get
            {
                return mHealth;
            }
            set
            {
                // Returning early on an unchanged value avoids a redundant binding update. The
                // same guard is used by the other stat, price and ability setters.
                if (mHealth == value)
                    return;
                mHealth = value;
                RaisePropertyChanged2("Health");
            }
        }

        private int mCritChance;
        [Binding]
        public int CritChance
        {
            get
            {
                return mCritChance;
            }
            set
            {
                if (mCritChance == value)
                    return;
                mCritChance = value;
                RaisePropertyChanged2("CritChance");
            }
        }

        private int mArmor;
        [Binding]
        public int Armor
        {
            get
            {
                return mArmor;
            }
            set
            {
                if (mArmor == value)
                    return;
                mArmor = value;
                RaisePropertyChanged2("Armor");
            }
        }

        private float mMoveSpeed;
        [Binding]
        public float MovementSpeed
        {
            get
            {
                return mMoveSpeed;
            }
            set
            {
                if (mMoveSpeed == value)
                    return;
                mMoveSpeed = value;
                RaisePropertyChanged2("MovementSpeed");
            }
        }

        private int mUpgradePrice;
        [Binding]
        public int UpgradePrice
        {
            get
            {
                return mUpgradePrice;
            }
            set
            {
                if (mUpgradePrice == value)
                    return;
                mUpgradePrice = value;
                RaisePropertyChanged2("UpgradePrice");
            }
        }

        private int mUnlockPrice;
        [Binding]
        public int UnlockPrice
        {
            get
            {
                return mUnlockPrice;
            }
            set
            {
                if (mUnlockPrice == value)
                    return;
                mUnlockPrice = value;
                RaisePropertyChanged2("UnlockPrice");
            }
        }

        /// <summary>
        /// Number of hero parts needed for the next level. Refresh writes it from
        /// ServerSettings.ScoreThresholds only for heroes between locked and max, and
        /// OnUpgradeClicked reads it. For a locked or maxed hero it keeps whatever value was last
        /// written.
        /// </summary>
        private int mUpgradeCardAmount;

        private Sprite mPhoto;
        [Binding]
        public Sprite Photo
        {
            get
            {
                return mPhoto;
            }
            set
            {
                mPhoto = value;
                RaisePropertyChanged2("Photo");
            }
        }

        private Sprite mIcon;
        [Binding]
        public Sprite ActiveIcon
        {
            get
            {
                return mIcon;
            }
            set
            {
                mIcon = value;
                RaisePropertyChanged2("ActiveIcon");
            }
        }

        private string mAbilityName;
        [Binding]
        public string AbilityName
        {
            get
            {
                return mAbilityName;
            }
            set
            {
                if (mAbilityName == value)
                    return;
                mAbilityName = value;
                RaisePropertyChanged2("AbilityName");
            }
        }

        private string mAbilityDes;
        [Binding]
        public string AbilityDescription
        {
            get
            {
                return mAbilityDes;
            }
            set
            {
                if (mAbilityDes == value)
                    return;
                mAbilityDes = value;
                RaisePropertyChanged2("AbilityDescription");
            }
        }

        /// <summary>
        /// UI references resolved once in Awake from fixed hierarchy paths.
        /// </summary>
        private Image imgLevel;
        private Transform transImgLvbarSlide;
        private Image imgExp;
        private Text textExpProgress;

        private GameObject buttonSelect;
        private GameObject buttonUnlock;
        private GameObject buttonSpecialUnlock;
        private GameObject buttonUpgrade;

        private GameObject mGoPropertyPanel;
        private GameObject mGoAbilityPanel;
        private GameObject mGoButtonTry;
        private TextMeshProUGUI mTmGoCondition;

        /// <summary>
        /// Assigned from outside this code and used only as the anchor position for the hero info
        /// toast.
        /// </summary>
        public Transform heroInfoBn;

        /// <summary>
        /// Optional Spine effects. Each is hidden again by its matching animation callback once its
        /// one-shot animation completes.
        /// </summary>
        private SkeletonGraphic lvSkelGra;
        private SkeletonGraphic healthSkelGra;
        private SkeletonGraphic movementSpeedSkelGra;
        private SkeletonGraphic armorSkelGra;
        private SkeletonGraphic criticalChanceSkelGra;
        private SkeletonGraphic abilitySkelGra;

        private Text healthText;
        private Text movementSpeedText;
        private Text armorText;
        private Text criticalChanceText;

        private Transform transPassiveContext;

        /// <summary>
        /// Set only by ShowUpgradeEffect and cleared at the end of Refresh, so only the single
        /// Refresh that follows a successful upgrade plays the stat and ability animations.
        /// </summary>
        private bool isTryToUpgrade;

        /// <summary>
        /// Resolves children by fixed paths. transform.Find returns null for a missing path, so the
        /// buttons, bars, texts and panels must exist in the hierarchy. Only the level bar spine
        /// and the four stat spines are checked for null; the ability spine is not.
        /// </summary>
        void Awake()
        {
            buttonSelect = transform.Find("Panel/RightPanel/SelectButton").gameObject;
            buttonUnlock = transform.Find("Panel/LeftPanel/UnlockButton").gameObject;
            buttonSpecialUnlock = transform.Find("Panel/LeftPanel/SpecialUnlockButton").gameObject;
            buttonUpgrade = transform.Find("Panel/LeftPanel/UpgradeButton").gameObject;

            imgLevel = transform.Find("Panel/RightPanel/lvbar/bar").GetComponent<Image>();
            transImgLvbarSlide = transform.Find("Panel/RightPanel/lvbar/Image");
            imgExp = transform.Find("Panel/LeftPanel/lvprogress/bar").GetComponent<Image>();
            textExpProgress = imgExp.transform.parent.Find("Text").GetComponent<Text>();

            mGoPropertyPanel = transform.Find("Panel/RightPanel/PropertyPanel").gameObject;
            mGoAbilityPanel = transform.Find("Panel/RightPanel/AbilityPanel").gameObject;
            mGoButtonTry = transform.Find("Panel/RightPanel/TryButton").gameObject;
            mTmGoCondition = mGoButtonTry.transform.Find("condition").GetComponent<TextMeshProUGUI>();

            // init dict hero try gem cost
            if (HEROTRY_GEM_DEF.Count == 0)
            {
                // The Count check above keeps a second Awake, from another window instance, from
                // adding the same keys again, which Dictionary.Add would reject by throwing.
                HEROTRY_GEM_DEF.Add(10002, 2000);
                HEROTRY_GEM_DEF.Add(10003, 350);
                HEROTRY_GEM_DEF.Add(10005, 1000);
                HEROTRY_GEM_DEF.Add(10006, 4000);
                HEROTRY_GEM_DEF.Add(10007, 60);
                HEROTRY_GEM_DEF.Add(10008, 3000);
                HEROTRY_GEM_DEF.Add(10009, 6000);
            }
            // The level-bar and stat spine effects are looked up one by one and left null when
            // their path is absent; Refresh uses them only during an upgrade animation.
            Transform spineTransform;
            spineTransform = transform.Find("Panel/RightPanel/lvbar/Image/spine");
            if (spineTransform != null)
            {
                lvSkelGra = spineTransform.GetComponent<SkeletonGraphic>();
            }
            spineTransform = transform.Find("Panel/RightPanel/PropertyPanel/Health/Image/spine");
            if (spineTransform != null)
            {
                healthSkelGra = spineTransform.GetComponent<SkeletonGraphic>();
            }
            spineTransform = transform.Find("Panel/RightPanel/PropertyPanel/MovementSpeed/Image/spine");
            if (spineTransform != null)
            {
                movementSpeedSkelGra = spineTransform.GetComponent<SkeletonGraphic>();
            }
            spineTransform = transform.Find("Panel/RightPanel/PropertyPanel/Armor/Image/spine");
            if (spineTransform != null)
            {
                armorSkelGra = spineTransform.GetComponent<SkeletonGraphic>();
            }
            spineTransform = transform.Find("Panel/RightPanel/PropertyPanel/CriticalChance/Image/spine");
            if (spineTransform != null)
            {
                criticalChanceSkelGra = spineTransform.GetComponent<SkeletonGraphic>();
            }
            healthText = transform.Find("Panel/RightPanel/PropertyPanel/Health/Text").GetComponent<Text>();
            movementSpeedText = transform.Find("Panel/RightPanel/PropertyPanel/MovementSpeed/Text").GetComponent<Text>();
            armorText = transform.Find("Panel/RightPanel/PropertyPanel/Armor/Text").GetComponent<Text>();
            criticalChanceText = transform.Find("Panel/RightPanel/PropertyPanel/CriticalChance/Text").GetComponent<Text>();
            transPassiveContext = transform.Find("Panel/RightPanel/AbilityPanel/Scroll View/Viewport/Content");
            abilitySkelGra = transform.Find("Panel/RightPanel/PropertyPanel/Ability/Image/spine").GetComponent<SkeletonGraphic>();
        }

        /// <summary>
        /// A null hero closes the window right away, after mHeroData has already been cleared.
        /// Otherwise names come from static config, and Refresh computes stats and costs before
        /// SetupButtonsState runs. SetupButtonsState runs last, so its choice for the upgrade
        /// button replaces the one Refresh made.
        /// </summary>
        public void SetHero(HeroData2 heroData, bool isSelected)
		{
            mHeroData = heroData;
      
            if (heroData == null) {
                CloseWindow();
                return;
            }

            HeroData staticData = ConfigManager.Instance.GetHeroData(heroData.HeroId);
            HeroName = staticData.Name;
            HeroNick = staticData.NickName;

            // The first entry of Abilities is the main ability key; the same key plus
            // DescriptionSuffix gives its description. The array must have at least one entry.
            AbilityName = LocalizationManager.Translate(staticData.Abilities[0]);
            AbilityDescription = LocalizationManager.Translate(staticData.Abilities[0] + GameConfig.DescriptionSuffix);

            Refresh();

            UnlockPrice = staticData.UnlockAmount;
            SetupButtonsState(isSelected, (UnlockType2)staticData.UnlockType);
            // The portrait is loaded from the "hero_icon" bundle under a name built from a fixed
            // prefix and the hero's id text.
            Sprite picture = AssetBundleManager.LoadAsset<Sprite>("hero_icon", "lihui_" + heroData.HeroIdText);
			Photo = picture;
		}

        /// <summary>
        /// For the selected hero it shows the select button and both panels, and shows upgrade only
        /// when the level is strictly between 0 and ConfigInt02. For any other hero it hides select
        /// and upgrade, may swap the panels for the try button, and then picks an unlock button by
        /// unlock type.
        /// </summary>
        private void SetupButtonsState(bool isSelected, UnlockType2 unlockType)
        {
            if (isSelected)
            {
                buttonSelect.SetActive(true);
                buttonUnlock.SetActive(false);
                buttonSpecialUnlock.SetActive(false);
                buttonUpgrade.SetActive(mHeroData.Level > 0 && mHeroData.Level < GameConfig.ConfigInt02);
                mGoPropertyPanel.SetActive(true);
                mGoAbilityPanel.SetActive(true);
                mGoButtonTry.SetActive(false);
                return;
            }
            if (BasementController.Instance.canTryHero)
            {
                // The hero id must be a key in HEROTRY_GEM_DEF; the dictionary indexer throws for
                // an id that is absent. Its value fills the {0} slot of the translated condition
                // text.
                mTmGoCondition.text = string.Format(LocalizationManager.Translate("hero_open_condition_des"), HEROTRY_GEM_DEF[mHeroData.HeroId]);
                mGoPropertyPanel.SetActive(false);
                mGoAbilityPanel.SetActive(false);
                mGoButtonTry.SetActive(true);
            }
            buttonSelect.SetActive(false);
            buttonUpgrade.SetActive(false);
            // unlock
            Text txtSpecial = buttonSpecialUnlock.transform.Find("Text").GetComponent<Text>();
            // Currency and Soul heroes use the normal unlock button, shown only when PlayerData
            // reports the requirement met, and never the special button.
            if (unlockType == UnlockType2.Currency || unlockType == UnlockType2.Soul) 
            {
                bool canUnlock = ModuleLocator.Get<PlayerData>().IsRequirementMet(mHeroData.HeroId);
                buttonUnlock.SetActive(canUnlock);
                buttonSpecialUnlock.SetActive(false);
                if (unlockType == UnlockType2.Soul)
                {
                    txtSpecial.text = LocalizationManager.Translate("unlock");
                }
            }
            else    // special
            {
                // Every other unlock type shows the special button. Its label changes only for
                // Achievement and Lottery; any other type keeps the label left by an earlier call,
                // since the same button object is reused.
                buttonUnlock.SetActive(false);
                buttonSpecialUnlock.SetActive(true);

                if (unlockType == UnlockType2.Achievement)
                {
                    txtSpecial.text = LocalizationManager.Translate("unlock_achievenment");
                }
                else if (unlockType == UnlockType2.Lottery)
                {
                    txtSpecial.text = LocalizationManager.Translate("unlock_lottery");
                }
            }
        }

        /// <summary>
        /// True while an ad is being requested or shown, so a repeated tap on the try button does
        /// nothing. It is cleared when no ad is ready and after every ad result.
        /// </summary>
        private bool isReady = false;

        /// <summary>
        /// Has no effect once the free try has been spent (canTryHero false) or while an ad is
        /// already pending.
        /// </summary>
        public void OnTryClicked()
        {
            if (BasementController.Instance.canTryHero)
            {
                if (isReady)
                    return;
                ShowAd();
            }
        }

        /// <summary>
        /// Clears the try flag before selecting, so the free try can be used only once.
        /// OnSelectClicked then makes this hero the selected one and closes the window.
        /// </summary>
        private void TryHero() {
            BasementController.Instance.canTryHero = false;
            OnSelectClicked();
        }

        /// <summary>
        /// Uses the "rewardedVideo" placement and returns whether the ad was started. Its outcome
        /// arrives later in HandleShowResult; when no ad is ready it shows a popup and releases the
        /// isReady lock at once.
        /// </summary>
        bool ShowAd()
        {
            isReady = true;
            if (Advertisement.IsReady("rewardedVideo"))
            {
                var options = new ShowOptions { resultCallback = HandleShowResult };
                Advertisement.Show("rewardedVideo", options);
                return true;
            }
            else
            {
                Debug.LogError("ad video not ready");
                isReady = false;

                Popup.Create(LocalizationManager.Translate("tips_ad_notready"))
                    .AddAction(LocalizationManager.Translate("button_ok"));

                return false;
            }
        }

        /// <summary>
        /// Only a finished ad grants the try. A skipped or failed ad leaves canTryHero set, so the
        /// player can tap again; isReady is reset in every case.
        /// </summary>
        void HandleShowResult(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    Debug.Log("The ad was successfully shown.");
                    // show ad video finish try its gift
                    TryHero();
                    break;
                case ShowResult.Skipped:
                    Debug.Log("The ad was skipped before reaching the end.");
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    Popup.Create(LocalizationManager.Translate("tips_ad_fail"))
                        .AddAction(LocalizationManager.Translate("button_ok"));

                    break;
            }
            isReady = false;
        }

        /// <summary>
        /// When a hero entity with a live controller exists, its position and the old hero are
        /// captured before SwitchHero replaces it. After the switch the new hero is marked selected
        /// and moved to that spot, and a dialog chosen by the old hero's Rank appears above it.
        /// Without a controller or entity it only marks the selection. The window closes at once,
        /// without waiting for the switch to finish.
        /// </summary>
        public void OnSelectClicked()
		{
            if (GameController.Instance.HeroEntity != null)
            {
                Unit2 lastHero = GameController.Instance.HeroEntity;
                UnitController monster = GameController.Instance.HeroEntity.GetController();
                if (monster)
                {
                    Vector3 heroPos = monster.transform.position;
                    // The same world position is kept twice: as a Vector3 for the dialog and as a
                    // Vector2, dropping z, for MoveHero.
                    Vector2 monsterPos = monster.transform.position;
                    BasementController.Instance.SwitchHero(mHeroData.HeroId).OnComplete(delegate
                    {
                        BasementController.Instance.SetSelectedHero(mHeroData.HeroId, false);
                        BasementController.Instance.MoveHero(GameController.Instance.HeroEntity, monsterPos).OnComplete(delegate
                        {
                            GameDialogBoxUI msgBox = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null);
                            // The dialog key is "unselect_hero_" plus the previous hero's Rank,
                            // placed 1.36 units above where that hero stood.
                            msgBox.PopDialogAutoHide(LocalizationManager.Translate("unselect_hero_" + lastHero.Rank), (Vector2)(heroPos + new Vector3 (0, 1.36f)), 0.85f);
                        });
                    });
                } 
                else
                {
                    BasementController.Instance.SetSelectedHero(mHeroData.HeroId, false);
                }
            }
            else
            {
                BasementController.Instance.SetSelectedHero(mHeroData.HeroId, false);
            }
            CloseWindow();
		}

        /// <summary>
        /// Checks gold against mUpgradePrice and then owned parts against mUpgradeCardAmount, both
        /// taken from the last Refresh; a hero with no parts entry counts as 0. Each failure plays
        /// a sound and shows a popup. On success PlayerData.UpgradeHero is called with
        /// ShowUpgradeEffect as its callback.
        /// </summary>
        public void OnUpgradeClicked()
        {
            PlayerData basement = ModuleLocator.Get<PlayerData>();
            if (basement.Gold < mUpgradePrice)
            {
                Debug.Log("has:" + basement.Gold + ",need:" + mUpgradePrice);
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                Popup.Create(LocalizationManager.Translate("tips_insufficient_gold"))
                    .AddAction(LocalizationManager.Translate("button_ok"));
                return;
            }
            int count = 0;
            basement.HeroPartsCounts.TryGetValue(mHeroData.HeroId, out count);
            if (count < mUpgradeCardAmount)
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                Popup.Create(LocalizationManager.Translate("tips_insufficient_hero_part"))
                    .AddAction(LocalizationManager.Translate("button_ok"));
                return;
            }
            basement.UpgradeHero(mHeroData.HeroId, ShowUpgradeEffect);
        }

        /// <summary>
        /// Recomputes every level-dependent value. The stat arrays are indexed by level minus one,
        /// with a locked hero (level 0) also reading index 0; for example, level 3 reads index 2.
        /// </summary>
        void Refresh()
        {
            // bar
			HeroLevel = mHeroData.Level;

            HeroData staticData = ConfigManager.Instance.GetHeroData(mHeroData.HeroId);

            bool heroBuffEffect = false;
            int level = 0;
            if (mHeroData.Level != 0)
            {
                level = mHeroData.Level - 1;
                // Highlights play only right after an upgrade, and only when a previous level
                // exists (index above 0) to compare against. Each stat that rose from index
                // level-1 to level turns its text green and plays its spine once.
                if (isTryToUpgrade && level > 0)
                {
                    lvSkelGra.gameObject.SetActive(true);
                    lvSkelGra.AnimationState.SetAnimation(0, "animation", false).Complete += new Spine.AnimationState.TrackEntryHandler(LevelAniCallback);
                    if (staticData.Health[level] > staticData.Health[level - 1])
                    {
                        healthText.color = Color.green;
                        healthSkelGra.gameObject.SetActive(true);
                        healthSkelGra.AnimationState.SetAnimation(0, "animation", false).Complete += new Spine.AnimationState.TrackEntryHandler(HealthAniCallback);
                        heroBuffEffect = true;
                    }
                    if (staticData.CritChance[level] > staticData.CritChance[level - 1])
                    {
                        criticalChanceText.color = Color.green;
                        criticalChanceSkelGra.gameObject.SetActive(true);
                        criticalChanceSkelGra.AnimationState.SetAnimation(0, "animation", false).Complete += new Spine.AnimationState.TrackEntryHandler(CriticalChanceAniCallback);
                        heroBuffEffect = true;
                    }
                    if (staticData.Armor[level] > staticData.Armor[level - 1])
                    {
                        armorText.color = Color.green;
                        armorSkelGra.gameObject.SetActive(true);
                        armorSkelGra.AnimationState.SetAnimation(0, "animation", false).Complete += new Spine.AnimationState.TrackEntryHandler(ArmorAniCallback);
                        heroBuffEffect = true;
                    }
                    if (staticData.MovementSpeed[level] > staticData.MovementSpeed[level - 1])
                    {
                        movementSpeedText.color = Color.green;
                        movementSpeedSkelGra.gameObject.SetActive(true);
                        movementSpeedSkelGra.AnimationState.SetAnimation(0, "animation", false).Complete += new Spine.AnimationState.TrackEntryHandler(MovementSpeedAniCallback);
                        heroBuffEffect = true;
                    }
                }
            }
            // The bound stats are set after the highlight checks, so a green text shows the new
            // value.
            Health = staticData.Health[level];
            CritChance = staticData.CritChance[level];
            Armor = staticData.Armor[level];
            MovementSpeed = staticData.MovementSpeed[level];

            // btn upgrade text
            PlayerData basement = ModuleLocator.Get<PlayerData>();
            // For a hero between locked and max, the gold price is the LevelRewards entry for the
            // next level; for example, level 4 reads key 5. A missing key gives 0. Otherwise the
            // upgrade button is hidden.
            if (mHeroData.Level < GameConfig.ConfigInt02 && mHeroData.Level > 0)
            {
                // button upgrade
                basement.FindHeroById(mHeroData.HeroId);
                int gold = 0;
                ServerSettings.LevelRewards.TryGetValue(mHeroData.Level + 1, out gold);
                UpgradePrice = gold;
            }
            else
            {
                buttonUpgrade.SetActive(false);
            }

            // soul upgrade cost
            int count = 0;
            basement.HeroPartsCounts.TryGetValue(mHeroData.HeroId, out count);
            // locked or max
            if (mHeroData.Level == 0 || mHeroData.Level >= GameConfig.ConfigInt02)
            {
                textExpProgress.text = count + "/-";
                imgExp.fillAmount = 1;
            }
            else
            {
                // The progress text is owned parts over the threshold for the next level, and the
                // fill is their ratio capped at 1. For example, 7 of 10 gives "7/10" and 0.7,
                // while 12 of 10 gives "12/10" and a full bar.
                ServerSettings.ScoreThresholds.TryGetValue(mHeroData.Level + 1, out mUpgradeCardAmount);
                textExpProgress.text = count + "/" + mUpgradeCardAmount;
                float exp = (float)count / mUpgradeCardAmount;
                if (exp > 1)
                {
                    exp = 1;
                }
                imgExp.fillAmount = exp;
            }


            // create ability
            if (staticData.LevelAbilities!=null && staticData.LevelAbilities.Length > 0)
            {
                var abilities = ConfigManager.Instance.GetAbilities(staticData.AbilityFile);
                int upgradeAbilityIndex = -1;
                List<PassiveAbilityViewModel> passiveAbilityList = new List<PassiveAbilityViewModel>();
                for (int i = 0; i < staticData.LevelAbilities.Length; i++)
                {
                    KeyValue kvPassive;
                    if(!abilities.TryGetValue(staticData.LevelAbilities[i],out kvPassive))
                    {
                        Debug.LogError("Can't find ability data "+ staticData.LevelAbilities[i]);
                        continue;
                    }

                    // unlock state
                    bool isUnlock = false;
                    if (i >= 1)
                    {
                        isUnlock = mHeroData.CanUpgradeTo(i);
                    }

                    // auto upgrade
                    bool isAutoUpgradeNew = false;
                    // Entry 0 is always unlocked and auto-upgraded, overriding the CanUpgradeTo
                    // result that the later entries use.
                    if (i == 0)
                    {
                        isUnlock = true;
                        isAutoUpgradeNew = true;
                    }

                    if (abilities[staticData.LevelAbilities[i]]["AbilityTexture"]==null)
                    {
                        continue;
                    }

                    PassiveAbilityViewModel passiveAbilityViewModel = new PassiveAbilityViewModel(kvPassive, isUnlock, isAutoUpgradeNew, i);
                    passiveAbilityList.Add(passiveAbilityViewModel);

                    // unlock item ani
                    if (mHeroData.Level > 1 && i == mHeroData.Level - 2)
                    {
                        upgradeAbilityIndex = passiveAbilityList.Count - 1;
                    }
                }
                // The content starts with a single template row, which is cloned so the row count
                // matches the list. This happens only while one child exists, so later refreshes
                // reuse the rows already built.
                if (transPassiveContext.childCount == 1)
                {
                    var transChild = transPassiveContext.GetChild(0).gameObject;
                    for (int i = 0; i < passiveAbilityList.Count - 1; i++)
                    {
                        // Parenting with worldPositionStays false, and then resetting scale, keeps
                        // each clone in the content's local layout.
                        var go = Object.Instantiate(transChild, Vector3.zero, Quaternion.identity);
                        go.transform.SetParent(transPassiveContext, false);
                        go.transform.localScale = Vector3.one;
                    }
                }
                // Each row at position i receives list entry i, and only the row matching
                // upgradeAbilityIndex plays its unlock animation during an upgrade.
                for (int i = 0; i < transPassiveContext.childCount; i++)
                {
                    SelectHeroPassiveItemController item = transPassiveContext.GetChild(i).GetComponent<SelectHeroPassiveItemController>();
                    item.SetData(passiveAbilityList[i]);

                    if (isTryToUpgrade && upgradeAbilityIndex != -1)
                    {
                        if (upgradeAbilityIndex == i)
                        {
                            item.PlayUnlockAni();
                            heroBuffEffect = true;
                        }
                    }
                }
            }

            // no hero buff up check to upgrade ability
            if (isTryToUpgrade)
            {
                if (!heroBuffEffect)
                {
                    abilitySkelGra.gameObject.SetActive(true);
                    abilitySkelGra.AnimationState.SetAnimation(0, "animation", false).Complete += new Spine.AnimationState.TrackEntryHandler(AbilityAniCallback);
                }
            }
            // Cleared on every pass, so the animations play only on the Refresh that follows
            // ShowUpgradeEffect.
            isTryToUpgrade = false;
        }

        /// <summary>
        /// Callback for PlayerData.UpgradeHero; it turns on upgrade animations for one Refresh.
        /// </summary>
        void ShowUpgradeEffect()
        {
            isTryToUpgrade = true;
            Refresh();
        }

        /// <summary>
        /// Spine completion handlers. Each hides its effect and, for stats, restores the white text
        /// colour set green in Refresh.
        /// </summary>
        void LevelAniCallback(TrackEntry entry)
        {
            lvSkelGra.gameObject.SetActive(false);
        }
        void HealthAniCallback(TrackEntry entry)
        {
            healthSkelGra.gameObject.SetActive(false);
            healthText.color = Color.white;
        }
        void CriticalChanceAniCallback(TrackEntry entry)
        {
            criticalChanceSkelGra.gameObject.SetActive(false);
            criticalChanceText.color = Color.white;
        }
        void ArmorAniCallback(TrackEntry entry)
        {
            armorSkelGra.gameObject.SetActive(false);
            armorText.color = Color.white;
        }
        void MovementSpeedAniCallback(TrackEntry entry)
        {
            movementSpeedSkelGra.gameObject.SetActive(false);
            movementSpeedText.color = Color.white;
        }
        void AbilityAniCallback(TrackEntry entry)
        {
            abilitySkelGra.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only Soul unlocks act here. If the diamond balance is below UnlockAmount a popup is
        /// shown; otherwise UpgradeHero runs and its callback refreshes the window and shows the
        /// selected-state buttons. Currency and Level only log, and other types do nothing.
        /// </summary>
        public void OnUnlockClicked()
        {
            HeroData staData = ConfigManager.Instance.GetHeroData(mHeroData.HeroId);
            UnlockType2 type = (UnlockType2)staData.UnlockType;
            switch (type)
            {
                case UnlockType2.Currency:
                    Debug.Log("Unlock price is " + staData.UnlockAmount + " yuan");
                    break;
                case UnlockType2.Soul:
                    PlayerData basement = ModuleLocator.Get<PlayerData>();
                    if (basement.Diamond < staData.UnlockAmount)
                    {
                        UnlockingFailure(UnlockType2.Soul);
                        break;
                    }
                    basement.UpgradeHero(mHeroData.HeroId, delegate()
                    {
                        Refresh();
                        SetupButtonsState(true, (UnlockType2)staData.UnlockType);
                    });
                    break;
                case UnlockType2.Level:
                    Debug.Log("Pass level " + staData.UnlockAmount + " to unlock");
                    break;
            }
        }

        /// <summary>
        /// Shows a popup only for Soul; any other type is just logged.
        /// </summary>
        void UnlockingFailure(UnlockType2 type)
        {
            Debug.Log("Unlock failed " + type);

            if (type == UnlockType2.Soul)
            {
                Popup.Create(LocalizationManager.Translate("tips_unlock_insufficient_soul"))
                    .AddAction(LocalizationManager.Translate("button_ok"));
            }

        }

        /// <summary>
        /// PassiveId 0, the first LevelAbilities entry, is labelled active and every other entry
        /// passive. The toast text is "label:description", with the description key built from the
        /// ability key plus DescriptionSuffix.
        /// </summary>
        public void OnAbilityClicked(SelectHeroPassiveItemController itemController)
        {
            PassiveAbilityViewModel viewModel = itemController.ViewModel;
            KeyValue abData = viewModel.Ability;
            string typeStr;
            if (viewModel.PassiveId == 0)
            {
                typeStr = LocalizationManager.Translate("active_ability");
            }
            else
            {
                typeStr = LocalizationManager.Translate("passive_ability");
            }
            string des = LocalizationManager.Translate(abData.Key + GameConfig.DescriptionSuffix);

            Toast.Create(string.Format("{0}:{1}", typeStr, des), this.transform.parent);
        }

        /// <summary>
        /// Shows the static Info text in a toast anchored at heroInfoBn, with the arrow pointing
        /// down.
        /// </summary>
        public void ShowHeroInfo()
        {
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            HeroData staticData = ConfigManager.Instance.GetHeroData(mHeroData.HeroId);
            MessageToast.Create(this.transform.parent, staticData.Info, heroInfoBn.position, ArrowFrame.ArrowDirection.Bottom, .3f);
        }

        /// <summary>
        /// Shows the same main-ability description as AbilityDescription, anchored at the tapped
        /// target's position.
        /// </summary>
        public void ShowMainAbilityInfo(GameObject target)
        {
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            HeroData staticData = ConfigManager.Instance.GetHeroData(mHeroData.HeroId);
            MessageToast.Create(this.transform.parent, LocalizationManager.Translate(staticData.Abilities[0] + GameConfig.DescriptionSuffix), target.transform.position, ArrowFrame.ArrowDirection.Bottom, .3f);
        }


    }



}
