/*
 * Binds one hero's details into a window and drives its unlock and upgrade controls. SetHero reads
 * the static HeroData from ConfigManager and the player's HeroData2 from PlayerData. It then sets
 * the button layout through UpdateButtonStatus and fills stats, prices, level bars and the passive
 * skill list through UpdateUnlockedHero. The click handlers check the player's resources and ask
 * PlayerData to unlock or upgrade, then rerun UpdateUnlockedHero in the callback. Three fields
 * carry state between calls: currentHero is set by SetHero, nextLevelPiece is written for the next
 * upgrade check, and needPlayAni is set by the upgrade callback so only that refresh animates.
 */
using Spine.Unity;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using KVLib;
using Rebellion.AssetBundles;

namespace Rebellion
{
    [Binding]
    public class HeroInfoUI : NotifyPropertyWindow
    {
        [Binding]
        public string HeroName
        {
            get { return HeroNameValue; }
            // Unlike the numeric properties, this setter raises HeroName even when the value is
            // unchanged.
            set
            {
                this.HeroNameValue = value;
                RaisePropertyChanged2("HeroName");
            }
        }

        [Binding]
        public int HeroLevel
        {
            get 
            {
                return HeroLevelValue;
            }
            set 
            {
                // Equal values return early, so a refresh that leaves the level unchanged sends no
                // notification to bound views.
                if (HeroLevelValue == value)
                    return;

                this.HeroLevelValue = value;
                RaisePropertyChanged2("HeroLevel");
            }
        }

        [Binding]
        public int Health
        {
            get
            {
                return HeroHealthValue;
            }
            set
            {
                if (HeroHealthValue == value)
                    return;

                this.HeroHealthValue = value;
                RaisePropertyChanged2("Health");
            }
        }

        [Binding]
        public int CritChance
        {
            get
            {
                return HeroCritChanceValue;
            }
            set
            {
                if (HeroCritChanceValue == value)
                    return;

                this.HeroCritChanceValue = value;
                RaisePropertyChanged2("CritChance");
            }
        }

        [Binding]
        public int Armor
        {
            get
            {
                return HeroArmorValue;
            }
            set
            {
                if (HeroArmorValue == value)
                    return;

                HeroArmorValue = value;
                RaisePropertyChanged2("Armor");
            }
        }

        [Binding]
        public float MovementSpeed
        {
            get
            {
                return HeroMovementSpeedValue;
            }
            set
            {
                // Floats compare exactly here, so any difference, however small, raises
                // MovementSpeed.
                if (HeroMovementSpeedValue == value)
                    return;

                this.HeroMovementSpeedValue = value;
                RaisePropertyChanged2("MovementSpeed");
            }
        }

        [Binding]
        public int UpgradePrice
        {
            get
            {
                return UpgradePriceValue;
            }
            set
            {
                if (UpgradePriceValue == value)
                    return;

                this.UpgradePriceValue = value;
                RaisePropertyChanged2("UpgradePrice");
            }
        }

        [Binding]
        public int UnlockPrice
        {
            get
            {
                return UnlockPriceValue;
            }
            set
            {
                if (UnlockPriceValue == value)
                    return;

                this.UnlockPriceValue = value;
                RaisePropertyChanged2("UnlockPrice");
            }
        }

        [Binding]
        public string ActiveAbilityName
        {
            get
            {
                return ActiveAbilityNameValue;
            }
            set
            {
                if (ActiveAbilityNameValue == value)
                    return;

                this.ActiveAbilityNameValue = value;
                RaisePropertyChanged2("ActiveAbilityName");
            }
        }

        [Binding]
        public string ActiveAbilityDescription
        {
            get
            {
                return ActiveAbilityDescriptionValue;
            }
            set
            {
                if (ActiveAbilityDescriptionValue == value)
                    return;

                this.ActiveAbilityDescriptionValue = value;
                RaisePropertyChanged2("ActiveAbilityDescription");
            }
        }

        [Binding]
        public Sprite ActiveAbilityIcon
        {
            get
            {
                return ActiveAbilityIconValue;
            }
            set
            {
                // Raises on every assignment, so loading the same sprite again still notifies
                // bound views.
                this.ActiveAbilityIconValue = value;
                RaisePropertyChanged2("ActiveAbilityIcon");
            }
        }

        [Binding]
        public Sprite AvatarSprite
        {
            get
            {
                return AvatarSpriteValue;
            }
            set
            {
                this.AvatarSpriteValue = value;
                RaisePropertyChanged2("AvatarSprite");
            }
        }

        [Binding]
        public string UpgradeInfo
        {
            get
            {
                return UpgradeInfoValue;
            }
            set
            {
                this.UpgradeInfoValue = value;
                RaisePropertyChanged2("UpgradeInfo");
            }
        }

        /// <summary>
        /// Starts at -1 so that a first assignment of a level of 0 or more always differs and
        /// raises HeroLevel.
        /// </summary>
        int HeroLevelValue = -1;

        /// <summary>
        /// Caches each fixed child the window uses, by its path under this transform. The prefab
        /// must contain every path, because Find returning null makes the following .gameObject or
        /// GetComponent call throw.
        /// </summary>
        private void Awake()
        {
            UpgradeButton = transform.Find("UpgradeButton").gameObject;
            UpgradeMax = transform.Find("UpgradeMax").gameObject;
            UpgradeInfoObject = transform.Find("UpgradeInfo").gameObject;
            UnlockButton = transform.Find("UnlockButton").gameObject;
            SpecialUnlockButton = transform.Find("SpecialUnlockButton").gameObject;
            HeroModel = transform.Find("Model");
            
            // Of these references, only levelBar and levelBarFace are null-checked when they are
            // used later.
            levelBar = transform.Find("lvbar/bar").GetComponent<Image>();
            levelBarFace = transform.Find("lvbar/Image");
            nextLevelBar = transform.Find("RightPanel/lvprogress/bar").GetComponent<Image>();
            nextLevelProgress = transform.Find("RightPanel/lvprogress/Text").GetComponent<Text>();
            skillContainer = transform.Find("RightPanel/AbilityPanel/Scroll View/Viewport/Content");
            
            levelUpAni = transform.Find("lvbar/Image/spine").GetComponent<SkeletonGraphic>();
            healthChangeAni = transform.Find("RightPanel/PropertyPanel/Health/Image/spine").GetComponent<SkeletonGraphic>();
            speedChangeAni = transform.Find("RightPanel/PropertyPanel/MovementSpeed/Image/spine").GetComponent<SkeletonGraphic>();
            armorChangeAni = transform.Find("RightPanel/PropertyPanel/Armor/Image/spine").GetComponent<SkeletonGraphic>();
            critChanceChangeAni = transform.Find("RightPanel/PropertyPanel/CriticalChance/Image/spine").GetComponent<SkeletonGraphic>();

            healthText = transform.Find("RightPanel/PropertyPanel/Health/Text").GetComponent<TextMeshProUGUI>();
            movementSpeedText = transform.Find("RightPanel/PropertyPanel/MovementSpeed/Text").GetComponent<TextMeshProUGUI>();
            armorText = transform.Find("RightPanel/PropertyPanel/Armor/Text").GetComponent<TextMeshProUGUI>();
            critChanceText = transform.Find("RightPanel/PropertyPanel/CriticalChance/Text").GetComponent<TextMeshProUGUI>();
            activeAbilityLevelUpAni = transform.Find("RightPanel/PropertyPanel/Ability/Image/spine").GetComponent<SkeletonGraphic>();
        }

        /// <summary>
        /// A repeated call with the id already shown returns at once. Refreshes of the same hero go
        /// through UnlockSuccess or the upgrade callback instead.
        /// </summary>
        public void SetHero(int heroId)
        {
            if (currentHero == heroId)
                return;

            currentHero = heroId;
            HeroData heroData = ConfigManager.Instance.GetHeroData(heroId);
            HeroData2 targetHero = ModuleLocator.Get<PlayerData>().FindHeroById(heroId);
            // A level of 0 counts as locked. A hero missing from PlayerData is logged and the
            // panel keeps its previous content.
            bool isUnlocked = targetHero != null && targetHero.Level > 0;
            if (targetHero == null)
            {
                Debug.LogError("nul hero:" + heroId);
                return;
            }

            // The portrait name is built from the id; for example, hero 12 loads lihui_12 from the
            // hero_icon bundle.
            AvatarSprite = AssetBundleManager.LoadAsset<Sprite>("hero_icon", "lihui_" + heroId);
            // UpdateButtonStatus runs first, and UpdateUnlockedHero then sets UpgradeButton and
            // UpgradeInfoObject again. So for a level 0 hero below the cap, the upgrade info ends
            // up visible while the button stays hidden.
            UpdateButtonStatus(isUnlocked, (UnlockType2)heroData.UnlockType);       
            UpdateUnlockedHero(targetHero);
            if (!isUnlocked)
            {
                // UnlockPrice is only written for locked heroes, so for an unlocked hero it keeps
                // whatever value was set last.
                UnlockPrice = heroData.UnlockAmount;
            }

            HeroName = heroData.Name;
            // Abilities[0] serves as the active ability. Its description key is the same key with
            // GameConfig.DescriptionSuffix appended.
            ActiveAbilityName = LocalizationManager.Translate(heroData.Abilities[0]);
            ActiveAbilityDescription = LocalizationManager.Translate(heroData.Abilities[0] + GameConfig.DescriptionSuffix);
        }

        private void UpdateComparationData(HeroData heroData)
        {
            
        }

        /// <summary>
        /// Chooses which upgrade and unlock controls are visible. UpgradeMax is only hidden here on
        /// the unlocked path; UpdateUnlockedHero shows it at the level cap.
        /// </summary>
        private void UpdateButtonStatus(bool unlocked, UnlockType2 unlockType)
        {
            if (unlocked)
            {
                UpgradeButton.SetActive(true);
                UpgradeInfoObject.SetActive(true);
                UpgradeMax.SetActive(false);

                UnlockButton.SetActive(false);
                SpecialUnlockButton.SetActive(false);
            }
            else
            {
                UpgradeButton.SetActive(false);
                UpgradeInfoObject.SetActive(false);
                // For Currency and Soul, the normal unlock button shows only when PlayerData
                // reports the requirement for currentHero met. Any other type, including
                // Achievement, shows the special button instead. currentHero must already be set,
                // as SetHero does before calling this.
                if (unlockType == UnlockType2.Currency || unlockType == UnlockType2.Soul)
                {
                    bool hasHero = ModuleLocator.Get<PlayerData>().IsRequirementMet(currentHero);
                    UnlockButton.SetActive(hasHero);
                    SpecialUnlockButton.SetActive(false);
                }
                else
                {
                    UnlockButton.SetActive(false);
                    SpecialUnlockButton.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Refreshes every level-dependent value from the hero's current Level. Stats are read at
        /// index Level - 1, or at index 0 for a level 0 hero, so level 0 and level 1 show the same
        /// stats.
        /// </summary>
        private void UpdateUnlockedHero(HeroData2 heroDesc)
        {
            // Set when any stat or passive unlock animation starts. If none starts during an
            // upgrade refresh, the active ability animation plays instead.
            bool needShowUnlockAni = false;
            HeroLevel = heroDesc.Level;

            HeroData heroData = ConfigManager.Instance.GetHeroData(currentHero);
            int index = 0;
            if (heroDesc.Level != 0)
            {
                index = heroDesc.Level - 1;
                // Animations only run on the refresh after an upgrade, and only from level 2 on,
                // because each check compares the new level's entry with the previous one.
                // Example: Level 3 gives index 2, and health turns green if Health[2] > Health[1].
                if (needPlayAni && index > 0)
                {
                    levelUpAni.gameObject.SetActive(true);
                    levelUpAni.AnimationState.SetAnimation(0, "animation", false).Complete += LevelUpAniComplete;
                    if (heroData.Health[index] > heroData.Health[index-1])
                    {
                        healthText.color = Color.green;
                        healthChangeAni.gameObject.SetActive(true);
                        healthChangeAni.AnimationState.SetAnimation(0, "animation", false).Complete += HealthChangeAniComplete;
                        needShowUnlockAni = true;
                    }
                    if (heroData.CritChance[index] > heroData.CritChance[index-1])
                    {
                        critChanceText.color = Color.green;
                        critChanceChangeAni.gameObject.SetActive(true);
                        critChanceChangeAni.AnimationState.SetAnimation(0, "animation", false).Complete += CritChangeAniComplete;
                        needShowUnlockAni = true;
                    }
                    if (heroData.Armor[index] > heroData.Armor[index-1])
                    {
                        armorText.color = Color.green;
                        armorChangeAni.gameObject.SetActive(true);
                        armorChangeAni.AnimationState.SetAnimation(0, "animation", false).Complete += ArmorChangeAniComplete;
                        needShowUnlockAni = true;
                    }
                    if (heroData.MovementSpeed[index] > heroData.MovementSpeed[index-1])
                    {
                        movementSpeedText.color = Color.green;
                        speedChangeAni.gameObject.SetActive(true);
                        speedChangeAni.AnimationState.SetAnimation(0, "animation", false).Complete += SpeedChangeAniComplete;
                        needShowUnlockAni = true;
                    }
                }
            }
            // Each stat array needs at least max(Level, 1) entries, or indexing throws
            // IndexOutOfRangeException.
            Health = heroData.Health[index];
            CritChance = heroData.CritChance[index];
            Armor = heroData.Armor[index];
            MovementSpeed = heroData.MovementSpeed[index];

            PlayerData guildData = ModuleLocator.Get<PlayerData>();
            int heroPieceCount = 0;
            // TryGetValue leaves heroPieceCount at 0 when no pieces are recorded for this hero.
            guildData.HeroPartsCounts.TryGetValue(heroDesc.HeroId, out heroPieceCount);

            // GameConfig.ConfigInt02 acts as the level cap here. Below it, the next level's cost
            // is shown; at or above it, the max marker replaces the upgrade controls.
            if (heroDesc.Level < GameConfig.ConfigInt02)
            {
                // A level 0 hero gets a full bar and text such as 7/-, because no next-level
                // threshold is read for it.
                if (heroDesc.Level == 0)
                {
                    UpgradeButton.SetActive(false);
                    UpgradeInfoObject.SetActive(true);
                    UpgradePrice = 0;
                    nextLevelBar.fillAmount = 1f;
                    nextLevelProgress.text = string.Format("{0}/-", heroPieceCount);
                }
                else
                {
                    UpgradeButton.SetActive(true);
                    UpgradeInfoObject.SetActive(true);
                    guildData.FindHeroById(heroDesc.HeroId);
                    int nextLvPrice = 0;
                    // Both tables are keyed by the level being reached, and a missing key leaves
                    // 0. nextLevelPiece is stored in the field because OnUpgradeClicked checks the
                    // player's pieces against it.
                    ServerSettings.LevelRewards.TryGetValue(heroDesc.Level + 1, out nextLvPrice);
                    UpgradePrice = nextLvPrice;
                    ServerSettings.ScoreThresholds.TryGetValue(heroDesc.Level + 1, out nextLevelPiece);
                    // Example: 30 pieces against a threshold of 20 gives 1.5, which is clamped to
                    // 1 for the bar while the text still reads 30/20.
                    float percent = heroPieceCount / (float)nextLevelPiece;
                    if(percent > 1f)
                    {
                        percent = 1f;
                    }
                    nextLevelBar.fillAmount = percent;
                    nextLevelProgress.text = string.Format("{0}/{1}", heroPieceCount, nextLevelPiece);
                }
                // Uses the same index as the stats, so LevelAbilities also needs at least
                // max(Level, 1) entries.
                string nextAbility = ConfigManager.Instance.GetHeroData(heroDesc.HeroId).LevelAbilities[index];
                UpgradeInfo = LocalizationManager.Translate(nextAbility + GameConfig.DescriptionSuffix);
            }
            else
            {
                // At the cap, the max marker replaces both upgrade controls and the price drops to
                // 0.
                UpgradeMax.SetActive(true);
                UpgradeButton.SetActive(false);
                UpgradeInfoObject.SetActive(false);
                nextLevelBar.fillAmount = 1f;
                nextLevelProgress.text = string.Format("{0}/-", heroPieceCount);
                UpgradePrice = 0;
            }
            // Example with a cap of 5 and level 2: barPercent is 0.4, and the marker moves to -255
            // + 510 * 0.4 = -51. It travels from -255 at level 0 to 255 at the cap.
            float barPercent = (float)HeroLevel / (float)GameConfig.ConfigInt02;
            if (levelBar != null)
            {
                levelBar.fillAmount = barPercent;
            }
            if (levelBarFace != null)
            {
                levelBarFace.localPosition = new Vector3(-255f + 510 * barPercent, 0, 0);
            }
            
            // toUnlockIndex indexes the skills list, not LevelAbilities, because entries without a
            // texture are skipped.
            int toUnlockIndex = -1;
            List<PassiveAbilityViewModel> skills = new List<PassiveAbilityViewModel>();

            if (heroData.LevelAbilities != null && heroData.LevelAbilities.Length > 0)
            {
                // Dictionary indexing throws KeyNotFoundException if a name in LevelAbilities is
                // missing from the ability file. A null AbilityTexture entry, by contrast, is
                // handled.
                Dictionary<string,KeyValue> abilityKeyValues = ConfigManager.Instance.GetAbilities(heroData.AbilityFile);
                // The icon comes from the first LevelAbilities entry, not from the Abilities[0]
                // entry used for the name.
                KeyValue abilityKeyValue = abilityKeyValues[heroData.LevelAbilities[0]]["AbilityTexture"];
                if (abilityKeyValue != null)
                {
                    ActiveAbilityIcon = AssetBundleManager.LoadAsset<Sprite>(abilityKeyValue.Value);
                }

                for (int i = 0; i < heroData.LevelAbilities.Length; i++)
                {
                    if (abilityKeyValues[heroData.LevelAbilities[i]]["AbilityTexture"] == null)
                        continue;

                    // Skills are built in LevelAbilities order. heroDesc.CanUpgradeTo(i) and i - 1
                    // are passed to the view model as computed.
                    PassiveAbilityViewModel passiveAbilityViewModel = new PassiveAbilityViewModel(abilityKeyValues[heroData.LevelAbilities[i]], heroDesc.CanUpgradeTo(i), false, i - 1);
                    skills.Add(passiveAbilityViewModel);
                    // Picks the entry at LevelAbilities index Level - 2; for Level 3 that is i =
                    // 1. Levels 0 and 1 pick none.
                    if (heroDesc.Level > 1 && (i == (heroDesc.Level - 2)))
                    {
                        toUnlockIndex = skills.Count - 1;
                    }
                }

                // The single template child is cloned once per extra skill. Later refreshes reuse
                // the existing children, and children beyond the number of skills are hidden.
                if (skillContainer.childCount == 1)
                {
                    // Cloning only happens while the container holds exactly one child. With 4
                    // skills, the first refresh adds 3 clones and later refreshes add none.
                    GameObject go = skillContainer.GetChild(0).gameObject;

                    for (int i = 0; i < skills.Count - 1; i++)
                    {
                        GameObject itemGO = GameObject.Instantiate(go, Vector3.zero, Quaternion.identity);
                        // With worldPositionStays false, the clone keeps its local layout values
                        // instead of its world position under the new parent.
                        itemGO.transform.SetParent(skillContainer, false);
                        itemGO.transform.localScale = Vector3.one;
                    }
                }

                for (int i = 0; i < skillContainer.childCount; i++)
                {
                    // Children past the skill count are hidden and only visible children receive
                    // data, so every child that can be shown needs a
                    // SelectHeroPassiveItemController.
                    bool hasSkill = i < skills.Count;
                    skillContainer.GetChild(i).gameObject.SetActive(hasSkill);
                    if (!hasSkill)
                        continue;
                    SelectHeroPassiveItemController itemC = skillContainer.GetChild(i).GetComponent<SelectHeroPassiveItemController>();
                    itemC.SetData(skills[i]);
                    // A played unlock animation counts as a shown animation, which suppresses the
                    // active ability animation below.
                    if (needPlayAni && toUnlockIndex != -1 && toUnlockIndex == i)
                    {
                        itemC.PlayUnlockAni();
                        needShowUnlockAni = true;
                    }
                }
            }
            // needPlayAni is cleared after every refresh. SetHero and UnlockSuccess refreshes
            // therefore never animate; only the upgrade callback sets the flag just before calling
            // here.
            if (needPlayAni && !needShowUnlockAni)
            {
                activeAbilityLevelUpAni.gameObject.SetActive(true);
                activeAbilityLevelUpAni.AnimationState.SetAnimation(0, "animation", false).Complete += ActiveAbilityLevelUpAniComplete;
            }
            needPlayAni = false;
        }

        public void OnUnlockClicked()
        {
            // The sound plays before the unlock type is checked, so every unlock click plays it.
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            HeroData heroData = ConfigManager.Instance.GetHeroData(currentHero);
            UnlockType2 unlockType = (UnlockType2)heroData.UnlockType;
            // Only Currency and Soul change the hero. Unlocked does nothing and Achievement only
            // logs the level to pass.
            switch (unlockType)
            {
                case UnlockType2.Unlocked:
                    break;
                // Currency logs the configured amount and refreshes the panel as unlocked through
                // UnlockSuccess.
                case UnlockType2.Currency:
                    Debug.Log("Unlock price is " + heroData.UnlockAmount + " yuan");
                    UnlockSuccess();
                    break;
                case UnlockType2.Soul:
                    PlayerData guildSaveData = ModuleLocator.Get<PlayerData>();
                    // Soul compares the player's Diamond count with UnlockAmount and lets
                    // PlayerData.UpgradeHero perform the unlock; the panel refreshes in its
                    // callback.
                    if (guildSaveData.Diamond >= heroData.UnlockAmount)
                    {
                        guildSaveData.UpgradeHero(currentHero, () =>
                        {
                            UnlockSuccess();
                        });
                    }
                    else
                    {
                        UnlockFailed(UnlockType2.Soul);
                    }
                    break;
                case UnlockType2.Achievement:
                    Debug.Log("Pass level " + heroData.UnlockAmount + " to unlock");
                    break;
            }
        }

        /// <summary>
        /// Only the Soul type shows a popup; other types are just logged.
        /// </summary>
        private void UnlockFailed(UnlockType2 type)
        {
            Debug.Log("Unlock failed " + type);
            if (type == UnlockType2.Soul)
            {
                Popup.Create(LocalizationManager.Translate("tips_unlock_insufficient_soul"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
            }
        }

        /// <summary>
        /// Forces the unlocked button layout, then re-reads the hero from PlayerData so the refresh
        /// sees its new level. needPlayAni is false here because every refresh clears it.
        /// </summary>
        private void UnlockSuccess()
        {
            UpdateButtonStatus(true, UnlockType2.Unlocked);
            HeroData2 targetHero = ModuleLocator.Get<PlayerData>().FindHeroById(currentHero);
            if (targetHero != null)
            {
                UpdateUnlockedHero(targetHero);
            }
        }

        /// <summary>
        /// One-shot flag, set in the upgrade callback and cleared at the end of UpdateUnlockedHero.
        /// </summary>
        bool needPlayAni = false;
        /// <summary>
        /// Checks gold against the displayed UpgradePrice, then pieces against nextLevelPiece; both
        /// were written by the last UpdateUnlockedHero. Each failed check plays sound 9008, shows a
        /// popup and returns before anything changes.
        /// </summary>
        public void OnUpgradeClicked()
        {
            PlayerData guildData = ModuleLocator.Get<PlayerData>();
            
            if (guildData.Gold < UpgradePrice)
            {
                Debug.Log("has:" + guildData.Gold + ",need:" + UpgradePrice);
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                Popup.Create(LocalizationManager.Translate("tips_insufficient_gold"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }
            int pieceCount = 0;
            guildData.HeroPartsCounts.TryGetValue(currentHero, out pieceCount);
            if (pieceCount < nextLevelPiece)
            {
                Singleton<SoundManager>.Instance.PlaySound(9008, false);
                Popup.Create(LocalizationManager.Translate("tips_insufficient_hero_part"), null, 0).AddAction(LocalizationManager.Translate("button_ok"), null);
                return;
            }

            HeroData2 targetHero = guildData.FindHeroById(currentHero);
            if (targetHero != null)
            {
                // The callback sets needPlayAni before refreshing, so the refresh plays the
                // level-up animations and then clears the flag.
                guildData.UpgradeHero(currentHero, () =>
                {
                    Singleton<SoundManager>.Instance.PlaySound(8001, false);
                    needPlayAni = true;
                    UpdateUnlockedHero(targetHero);
                });
            }
            else
            {
                Debug.LogError("OnUpgradeClicked hero is null:" + currentHero);
            }
        }

        /// <summary>
        /// Each Complete handler turns its Spine object off again until the next upgrade. The stat
        /// handlers also reset the text from green to white.
        /// </summary>
        void LevelUpAniComplete(Spine.TrackEntry trackentry)
        {
            levelUpAni.gameObject.SetActive(false);
        }
        void HealthChangeAniComplete(Spine.TrackEntry trackentry)
        {
            healthChangeAni.gameObject.SetActive(false);
            healthText.color = Color.white;
        }
        void CritChangeAniComplete(Spine.TrackEntry trackentry)
        {
            critChanceChangeAni.gameObject.SetActive(false);
            critChanceText.color = Color.white;
        }
        void ArmorChangeAniComplete(Spine.TrackEntry trackentry)
        {
            armorChangeAni.gameObject.SetActive(false);
            armorText.color = Color.white;
        }
        void SpeedChangeAniComplete(Spine.TrackEntry trackentry)
        {
            speedChangeAni.gameObject.SetActive(false);
            movementSpeedText.color = Color.white;
        }
        void ActiveAbilityLevelUpAniComplete(Spine.TrackEntry trackentry)
        {
            activeAbilityLevelUpAni.gameObject.SetActive(false);
        }

        Transform skillContainer;
        /// <summary>
        /// Id of the hero on display. SetHero sets it, and later handlers use it to look up config
        /// and player data.
        /// </summary>
        int currentHero;
        string HeroNameValue;
        int HeroHealthValue;
        string ActiveAbilityNameValue;
        string ActiveAbilityDescriptionValue;
        int HeroCritChanceValue;
        int HeroArmorValue;
        float HeroMovementSpeedValue;
        Sprite ActiveAbilityIconValue;
        Sprite AvatarSpriteValue;
        string UpgradeInfoValue;

        Transform HeroModel;
        private GameObject UpgradeButton;
        private GameObject UpgradeMax;
        private GameObject UpgradeInfoObject;
        private GameObject UnlockButton;
        private GameObject SpecialUnlockButton;
        private Image levelBar;
        private Transform levelBarFace;
        private Image nextLevelBar;
        private Text nextLevelProgress;   
        /// <summary>
        /// Pieces needed for the next level. It is written only on the below-cap branch for a hero
        /// above level 0, and read by OnUpgradeClicked.
        /// </summary>
        private int nextLevelPiece;  
        private SkeletonGraphic levelUpAni;
        private SkeletonGraphic healthChangeAni;
        private SkeletonGraphic speedChangeAni;
        private SkeletonGraphic armorChangeAni;
        private SkeletonGraphic critChanceChangeAni;
        private TextMeshProUGUI healthText;
        private TextMeshProUGUI movementSpeedText;
        private TextMeshProUGUI armorText;
        private TextMeshProUGUI critChanceText;
        private SkeletonGraphic activeAbilityLevelUpAni;

        private int UpgradePriceValue;
        private int UnlockPriceValue;
    }
}
