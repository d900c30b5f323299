/*
 * Drives the end-of-run window, showing win or loss, the level and wave reached, a screenshot, the
 * hero's weapons, tarot and ornament icons, and the medal rewards. Values reach the view through
 * UnityWeld bindings: each bound property raises PropertyChanged so bound widgets refresh. The
 * caller sets isGamePass, then calls SetPassedLevel and SetHero. SetPassedLevel starts a delayed
 * coroutine that fills the progress bar, reports the end of the game to the session manager, and
 * fills the reward rows when the session manager calls back. A rewarded video can add a medal and
 * gold bonus, and the OK and Again buttons leave the window by opening another window or reloading
 * the Game scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using KVLib;
using Rebellion.AssetBundles;
using Rebellion.Item;

using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityWeld;
using UnityWeld.Binding;

namespace Rebellion
{
    /// <summary>
    /// Marked for UnityWeld so the view can bind the [Binding] properties below by name, and
    /// implements INotifyPropertyChanged so those bindings hear about changes.
    /// </summary>
    [Binding]
    public class GameOverUI : WindowBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Child components found in Awake; the coroutine drives the progress bar through the first
        /// and moves the hero marker through the second.
        /// </summary>
        private GameProgressUI m_gameProgressUI;
        private GameOverHeroInfoUI m_gameOverHeroInfoUI;
        /// <summary>
        /// Backing fields for the bound properties; change them only through the properties, or the
        /// view will not refresh.
        /// </summary>
        private Sprite _AvatarSprite;
        private int _HeroLevel;
        private string _ProgressLevel;
        private int _KilledCreeps;
        private int _Honor;
        private int _NormalBoxCoin;
        private int _GoldBoxCoin;
        private Sprite _Screenshot;
        /// <summary>
        /// Must be set before SetPassedLevel, because it picks the title, the EndGame outcome,
        /// whether achievements are reset, and where OK goes.
        /// </summary>
        [UnityEngine.HideInInspector]
        public bool isGamePass;
        #region Binding
        [Binding]
        public Sprite AvatarSprite
        {
            get => _AvatarSprite;
            set
            {
                // Unity's overloaded == is used here, so the view is notified only when a
                // different sprite is assigned.
                if (_AvatarSprite != value)
                {
                    _AvatarSprite = value;
                    NotifyPropertyChanged("AvatarSprite");
                }
            }
        }


        [Binding]
        public int HeroLevel
        {
            get => _HeroLevel;
            set
            {
                if (_HeroLevel != value)
                {
                    _HeroLevel = value;
                    NotifyPropertyChanged("HeroLevel");
                }
            }
        }


        [Binding]
        public string ProgressLevel
        {
            get => _ProgressLevel;
            set
            {
                // string.Compare treats two nulls as equal and null as less than any string, so
                // the first non-null assignment always notifies.
                if (string.Compare(_ProgressLevel, value) != 0)
                {
                    _ProgressLevel = value;
                    NotifyPropertyChanged("ProgressLevel");
                }
            }
        }


        [Binding]
        public int KilledCreeps
        {
            get => _KilledCreeps;
            set
            {
                if (_KilledCreeps != value)
                {
                    _KilledCreeps = value;
                    NotifyPropertyChanged("KilledCreeps");
                }

            }
        }


        /// <summary>
        /// Filled from the medal amount that the session manager passes to SetRewardUI.
        /// </summary>
        [Binding]
        public int Medal
        {
            get => _Honor;
            set
            {
                if (_Honor != value)
                {
                    _Honor = value;
                    NotifyPropertyChanged("Honor");
                }

            }
        }


        [Binding]
        public int NormalBoxCoin
        {
            get => _NormalBoxCoin;
            set
            {
                if (_NormalBoxCoin != value)
                {
                    _NormalBoxCoin = value;
                    NotifyPropertyChanged("NormalBoxCoin");
                }
            }
        }


        [Binding]
        public int GoldBoxCoin
        {
            get => _GoldBoxCoin;
            set
            {
                if (_GoldBoxCoin != value)
                {
                    _GoldBoxCoin = value;
                    NotifyPropertyChanged("GoldBoxCoin");
                }
            }
        }


        [Binding]
        public Sprite Screenshot
        {
            get => _Screenshot;
            set
            {
                if (_Screenshot != value)
                {
                    _Screenshot = value;
                    NotifyPropertyChanged("Screenshot");
                }

            }
        }

        /// <summary>
        /// Inspector references toggled by isGamePass in SetPassedLevel; videoBn is also the button
        /// that shows the rewarded ad.
        /// </summary>
        public Image failTitleImage;
        public GameObject passTitle;
        public GameObject tombObj;
        public GameObject videoBn;
        /// <summary>
        /// The Image on videoBn, switched to a grayscale material once the video reward has been
        /// claimed.
        /// </summary>
        private Image sticker;
        private GameObject panel;
        private GameObject panelInfo;
        /// <summary>
        /// Totals last written by SetRewardUI, kept so the video bonus can be added on top of them.
        /// </summary>
        private int rewardMedal = 0;
        private int rewardGold = 0;

        /// <summary>
        /// True from the moment an ad is requested until its result arrives, so repeated taps do
        /// nothing meanwhile.
        /// </summary>
        private bool showAdLoading = false;
        /// <summary>
        /// Set once the video reward callback has updated the rows, and checked so the reward is
        /// not claimed again.
        /// </summary>
        private bool interstitialCompleted = false;

        /// <summary>
        /// Item-quality backgrounds that GetSpriteByColor chooses between.
        /// </summary>
        public Sprite whitebg;
        public Sprite greenbg;
        public Sprite bluebg;
        public Sprite purplebg;
        public Sprite goldenbg;

        /// <summary>
        /// Exactly one of these two objects is active, depending on whether the hero carries a
        /// backpack weapon.
        /// </summary>
        [SerializeField]
        private GameObject _noWeapon2Obj;

        [SerializeField]
        private GameObject _hasWeapon2Obj;

        private Sprite _Weapon1Sprite;
        private Sprite _Weapon2Sprite;
        private string _Weapon1Name;
        private string _Weapon2Name;
        private Sprite _Weapon1ColorSprite;
        private Sprite _Weapon2ColorSprite;

        [Binding]
        public Sprite Weapon1Sprite
        {
            get => _Weapon1Sprite;
            set
            {
                if (_Weapon1Sprite != value)
                {
                    _Weapon1Sprite = value;
                    NotifyPropertyChanged("Weapon1Sprite");
                }
            }
        }

        [Binding]
        public Sprite Weapon2Sprite
        {
            get => _Weapon2Sprite;
            set
            {
                if (_Weapon2Sprite != value)
                {
                    _Weapon2Sprite = value;
                    NotifyPropertyChanged("Weapon2Sprite");
                }
            }
        }

        /// <summary>
        /// Unlike the properties above, the name and color setters notify on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        [Binding]
        public string Weapon1Name
        {
            get => _Weapon1Name;
            set
            {
                _Weapon1Name = value;
                NotifyPropertyChanged("Weapon1Name");

            }
        }

        [Binding]
        public string Weapon2Name
        {
            get => _Weapon2Name;
            set
            {
                _Weapon2Name = value;
                NotifyPropertyChanged("Weapon2Name");
            }
        }

        [Binding]
        public Sprite Weapon1ColorSprite
        {
            get => _Weapon1ColorSprite;
            set
            {
                _Weapon1ColorSprite = value;
                NotifyPropertyChanged("Weapon1ColorSprite");
            }
        }

        [Binding]
        public Sprite Weapon2ColorSprite
        {
            get => _Weapon2ColorSprite;
            set
            {
                _Weapon2ColorSprite = value;
                NotifyPropertyChanged("Weapon2ColorSprite");
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a listener is attached, so setting properties before
        /// any binding exists is harmless.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The Find paths must match the prefab hierarchy; Find returns null for a missing path,
        /// and the next member access then throws.
        /// </summary>
        void Awake()
        {
            m_gameProgressUI = GetComponentInChildren<GameProgressUI>();
            m_gameOverHeroInfoUI = GetComponentInChildren<GameOverHeroInfoUI>();
            // The reward rows stay hidden until SetRewardUI receives the session manager's answer.
            transform.Find("Panel/RewardText").gameObject.SetActive(false);
            sticker = videoBn.GetComponent<Image>();
            panel = transform.Find("Panel").gameObject;
            panelInfo = transform.Find("PanelInfo").gameObject;
        }

        public void PassAllLevels()
        {
        }

        /// <summary>
        /// Swaps the main panel for the info panel; nothing here swaps them back.
        /// </summary>
        public void OnContinueClick()
        {
            panel.SetActive(false);
            panelInfo.SetActive(true);
        }

        public void SetPassedLevel(int levelIndex, int waveIndex)
        {
            // Level and wave joined with a dash, so level 3 wave 2 shows "3-2".
            ProgressLevel = String.Format("{0}-{1}", levelIndex, waveIndex);
            Texture2D screenShot = CameraController.Instance.Screenshot;
            // Texture2D converts to false when null or destroyed, so the screenshot is skipped
            // when the camera has none.
            if (screenShot)
            {
                var rect = new Rect(0, 0, screenShot.width, screenShot.height);
                // The sprite covers the whole texture and pivots on its center.
                Screenshot = Sprite.Create(screenShot, rect, new Vector2(0.5f, 0.5f));
            }

            failTitleImage.enabled = !isGamePass;
            passTitle.SetActive(isGamePass);
            tombObj.SetActive(!isGamePass);

            StartCoroutine(DelaySettingGameInfo(levelIndex, waveIndex));

            // On level 1, waves 0 and 1 hide the video button; every other level and wave leaves
            // it as the prefab set it.
            if (levelIndex == 1)
            {
                if (waveIndex == 0 || waveIndex == 1)
                {
                    videoBn.SetActive(false);
                }
            }
        }
        /// <summary>
        /// WaitForSecondsRealtime ignores Time.timeScale, so the delay still ends while the game is
        /// paused.
        /// </summary>
        IEnumerator DelaySettingGameInfo(int levelIndex, int waveIndex)
        {
            yield return new WaitForSecondsRealtime(0.6f);
            Singleton<SoundManager>.Instance.PlaySound(9043, false);
            // The journey kill count is read before it is reset; reversing these two lines would
            // make every count zero.
            int journeyKills = (int)ModuleLocator.Get<GameStatistics>().GetStat(StatType2.CreepKilledThisJourney);
            ModuleLocator.Get<GameStatistics>().ResetStat(StatType2.CreepKilledThisJourney);
            m_gameProgressUI.SetPassedLevel(levelIndex, waveIndex);
            // Progress-bar callback: on a loss the hero marker moves to positionX and the kills
            // are scaled by deltaCounter, so 0.5 of 40 kills shows 20, with the cast truncating
            // any fraction. On a pass the full count shows.
            m_gameProgressUI.LevelPassed += (passed, deltaCounter, positionX) => {
                if (!passed)
                {
                    Vector3 p = m_gameOverHeroInfoUI.transform.position;
                    p.x = positionX;
                    m_gameOverHeroInfoUI.transform.position = p;
                    KilledCreeps = (int)(deltaCounter * journeyKills);
                }
                else
                {
                    KilledCreeps = journeyKills;
                }
                                
            };
            ProcessRewards();
        }

        private void ProcessRewards()
        {
            // SetRewardUI runs as the callback of EndGame, so the reward rows fill only when the
            // session manager answers.
            ModuleLocator.Get<GameSessionManager>().EndGame(isGamePass, SetRewardUI);
            ModuleLocator.Get<CollectionManager>().SyncAchievements();
            // After a loss, achievements 97 and 98 are reset to 0 when they have partial progress:
            // 97 with a count of 1 or 2, and 98 with a count of 1 to 4. For example, a count of 2
            // on 97 resets, while 0 or 3 is kept.
            if (!isGamePass)
            {
                var playerData = ModuleLocator.Get<PlayerData>();
                var achievements = new Dictionary<int, int>();
                DataRecord record = playerData.GetOrCreateAchievement(97);
                if (record.Count < 3 && record.Count > 0)
                {
                    achievements.Add(97, 0);
                }
                record = playerData.GetOrCreateAchievement(98);
                if (record.Count < 5 && record.Count > 0)
                {
                    achievements.Add(98, 0);
                }
                // Saves only when something was reset, then reloads achievements in the callback
                // so the collection sees the saved values.
                if (achievements.Count > 0)
                {
                    playerData.SetAchievements(achievements, () => ModuleLocator.Get<CollectionManager>().LoadAchievements());
                }
            }
        }

        /// <summary>
        /// The list rows are found by child index: 0 is the base row, 1 the gold row and 2 the
        /// total row. Each row's child 0 holds the extra count and child 1 the amount.
        /// </summary>
        private void SetRewardUI(int medal, int baseReward, int extraCount, int goldReward)
        {
            var rewardText = transform.Find("Panel/RewardText");
            rewardText.gameObject.SetActive(true);
            var rewardView = rewardText.Find("list");
            var baseRow = rewardView.GetChild(0);
            var goldRow = rewardView.GetChild(1);
            var totalRow = rewardView.GetChild(2);
            // With no extra count, the count labels in the base and total rows are hidden; their
            // texts are still written below.
            if (extraCount == 0)
            {
                baseRow.GetChild(0).gameObject.SetActive(false);
                totalRow.GetChild(0).gameObject.SetActive(false);
            }
            Medal = medal;
            rewardText.Find("medal").GetComponentInChildren<Text>().text = "+" + medal;
            if (goldReward == 0)
            {
                goldRow.gameObject.SetActive(false);
            }
            // GetComponentInChildren with true also finds inactive Text, so hidden labels still
            // receive their values.
            baseRow.GetChild(0).GetComponentInChildren<Text>(true).text = extraCount.ToString();
            baseRow.GetChild(1).GetComponentInChildren<Text>().text = baseReward.ToString();
            goldRow.GetChild(1).GetComponentInChildren<Text>(true).text = goldReward.ToString();
            totalRow.GetChild(0).GetComponentInChildren<Text>(true).text = extraCount.ToString();
            // The total is the base plus the gold reward, so base 30 and gold 10 show 40. Both
            // totals are stored for the video bonus.
            rewardMedal = baseReward + goldReward;
            rewardGold = goldReward;
            totalRow.GetChild(1).GetComponentInChildren<Text>().text = rewardMedal.ToString();
        }

        public void SetHero(DailyChallengeEndUI.DailyChallengeResult heroData)
        {
            // Live data from the current hero entity replaces the passed-in data unless that
            // entity has isOldBadge set.
            if (GameController.Instance.HeroEntity != null && !GameController.Instance.HeroEntity.isOldBadge)
            {
                heroData = DailyChallengeEndUI.GetHeroData(GameController.Instance.HeroEntity, false);
            }

            // An "avatar_" icon is tried first; SetHero2 then tries a "head_" icon and replaces
            // this one when it loads.
            var heroAvatar = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<Sprite>("hero_icon", "avatar_" + heroData.HeroId);
            if (heroAvatar)
            {
                AvatarSprite = heroAvatar;
            }
            HeroLevel = heroData.HeroLevel;
            SetHero2(heroData);
            
        }

        public void OnOkClicked()
        {
            Debug.Log("OnOkClicked()");
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            // The time scale is restored before leaving, because the next scene or window would
            // otherwise run at the paused scale.
            Time.timeScale = 1;
            CloseWindow();
            ModuleLocator.Get<GameSessionManager>().IsArchiveUsed = false;
            // A win opens the mission-complete window inside the game UI container, and a loss
            // reloads the Game scene.
            if (isGamePass)
            {//游戏胜利
                Singleton<WindowManager>.Instance.OpenWindow(WindowId.MissionCompleted, GameUI.Instance.WindowContainer, 0.5f);
            }
            else
            {
                SceneManager.LoadScene("Game");
            }
        }

        public void OnAgainClick()
        {
            Debug.Log("OnAgainClick()");
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            var sessionManager = ModuleLocator.Get<GameSessionManager>();
            // Closing and reloading wait for StartNewGame's callback, so the new session exists
            // before the Game scene loads.
            sessionManager.StartNewGame(() =>
            {
                sessionManager.IsSessionBusy = true;
                CloseWindow();
                Time.timeScale = 1;
                SceneManager.LoadScene("Game");
            });
        }

        public void OnDoubleSoulClick() {
            // Ignored while an ad is in progress; see showAdLoading.
            if (showAdLoading)
                return;
            ShowAd();   
        }

        void ReqInterstitialCompletedRewards()
        {
            if (interstitialCompleted)
                return;
            // When the claim returns, both bonuses are added to the stored totals. With
            // rewardMedal 40, rewardGold 10 and a claim of medal 20 and gold 10, the total shows
            // 70 and the gold row shows 20.
            ModuleLocator.Get<GameSessionManager>().ClaimVideoAward((medal,gold) =>
            {
                var rewardView = transform.Find("Panel/RewardText/list");
                var goldRow = rewardView.GetChild(1);
                var totalRow = rewardView.GetChild(2);
                totalRow.gameObject.SetActive(true);
                        
                int sum = medal + gold;
                totalRow.GetChild(1).GetComponentInChildren<Text>().text = (rewardMedal + sum).ToString();
                goldRow.GetChild(1).GetComponentInChildren<Text>().text = (rewardGold + gold).ToString();

                // The button is grayed, hidden and flagged, so the reward cannot be requested
                // again from this window.
                sticker.material = Singleton<MaterialCache>.Instance.GetMaterial(MaterialCache.GrayscaleShader);
                videoBn.SetActive(false);
                interstitialCompleted = true;
            });
           
        }

        bool ShowAd()
        {

            // The flag is raised before the readiness check; when the ad is ready it stays up
            // until HandleShowResult clears it.
            showAdLoading = true;
            // Only the rewardedVideo placement is used. When it is not ready, the player sees a
            // localized popup and the method returns false.
            if (Advertisement.IsReady("rewardedVideo"))
            {
                var options = new ShowOptions { resultCallback = HandleShowResult };
                Advertisement.Show("rewardedVideo", options);


                return true;
            }
            else
            {
                Debug.LogError("ad video not ready");
                Popup.Create(LocalizationManager.Translate("tips_ad_notready")).AddAction(LocalizationManager.Translate("button_ok"));
                showAdLoading = false;
                return false;
            }
        }

        private void HandleShowResult(ShowResult result)
        {
            // Only a finished ad claims the reward; every outcome clears showAdLoading so the
            // button works again.
            switch (result)
            {
                case ShowResult.Finished:
                    Debug.Log("The ad was successfully shown.");
                    ReqInterstitialCompletedRewards();
                    showAdLoading = false;
                    break;
                case ShowResult.Skipped:
                    Debug.Log("The ad was skipped before reaching the end.");
                    showAdLoading = false;
                    break;
                case ShowResult.Failed:
                    Debug.LogError("The ad failed to be shown.");
                    Popup.Create(LocalizationManager.Translate("tips_ad_fail")).AddAction(LocalizationManager.Translate("button_ok"));
                    showAdLoading = false;
                    break;
            }
        }

        public void SetHero2(DailyChallengeEndUI.DailyChallengeResult heroData)
        {
            // Overrides the avatar set by SetHero whenever a "head_" icon exists for the hero.
            var heroAvatar = Rebellion.AssetBundles.AssetBundleManager.LoadAsset<Sprite>("hero_icon", "head_" + heroData.HeroId);
            if (heroAvatar)
            {
                AvatarSprite = heroAvatar;
            }
            // The weapon items are kept so the weapon click handlers can show the same items
            // later.
            _weapon1d = heroData.Weapon;
            if (_weapon1d != null)
            {
                Weapon1Sprite = AssetBundleManager.LoadAsset<Sprite>(_weapon1d.WeaponData.Texture);
                Weapon1Name = _weapon1d.WeaponData.Name;
                Weapon1ColorSprite = GetSpriteByColor(_weapon1d.Quality);
                // Ability icon slot i shows ability i. A null ability hides its slot, and the
                // icons container needs at least as many children as there are abilities, because
                // GetChild throws on an out-of-range index.
                var abilitySource = _weapon1d.RandomAbilityDatas;
                if (abilitySource != null)
                {
                    weapon1IconTrans.gameObject.SetActive(true);
                    Transform weaponIconBase1 = weapon1IconTrans.Find("icons");
                    for (int i = 0, length = abilitySource.Length; i < length; i++)
                    {
                        KeyValue ability = abilitySource[i];
                        if (ability == null)
                        {
                            weaponIconBase1.GetChild(i).GetComponent<Image>().enabled = false;
                        }
                        else
                        {
                            weaponIconBase1.GetChild(i).GetComponent<Image>().enabled = true;
                            var str = LocalizationManager.Translate(ability.Key + GameConfig.DescriptionSuffix);
                            weaponIconBase1.GetChild(i).GetComponent<PauseUISelectAbilityItemController>().description = str;
                            // The ability's AbilityTexture value names the sprite asset to load.
                            var icon = ability["AbilityTexture"];
                            weaponIconBase1.GetChild(i).GetComponent<Image>().sprite = AssetBundleManager.LoadAsset<Sprite>(icon.Value);
                        }
                    }
                }
                else
                {
                    weapon1IconTrans.gameObject.SetActive(false);
                }
            }
            _weapon2d = heroData.BackpackWeapon;
            if (_weapon2d != null)
            {
                _hasWeapon2Obj.SetActive(true);
                _noWeapon2Obj.SetActive(false);
                Weapon2Sprite = AssetBundleManager.LoadAsset<Sprite>(_weapon2d.WeaponData.Texture);
                Weapon2Name = _weapon2d.WeaponData.Name;
                Weapon2ColorSprite = GetSpriteByColor(_weapon2d.Quality);
                // Same slot-per-ability filling as the first weapon, applied to the backpack
                // weapon's icons.
                var abilitySource = _weapon2d.RandomAbilityDatas;
                if (abilitySource != null)
                {
                    weapon2IconTrans.gameObject.SetActive(true);
                    Transform weaponIconBase2 = weapon2IconTrans.Find("icons");
                    for (int i = 0, length = abilitySource.Length; i < length; i++)
                    {
                        KeyValue ability = abilitySource[i];
                        if (ability == null)
                        {
                            weaponIconBase2.GetChild(i).GetComponent<Image>().enabled = false;
                        }
                        else
                        {
                            weaponIconBase2.GetChild(i).GetComponent<Image>().enabled = true;
                            var str = LocalizationManager.Translate(ability.Key + GameConfig.DescriptionSuffix);
                            weaponIconBase2.GetChild(i).GetComponent<PauseUISelectAbilityItemController>().description = str;
                            var icon = ability["AbilityTexture"];
                            weaponIconBase2.GetChild(i).GetComponent<Image>().sprite = AssetBundleManager.LoadAsset<Sprite>(icon.Value);
                        }
                    }
                }
                else
                {
                    weapon2IconTrans.gameObject.SetActive(false);
                }
            }
            else
            {
                // With no backpack weapon, the placeholder shows, all its ability icons are
                // hidden, and the white background is used.
                _hasWeapon2Obj.SetActive(false);
                _noWeapon2Obj.SetActive(true);
                var weaponIconBase = weapon2IconTrans.Find("icons");
                for (int i = 0, length = weaponIconBase.childCount; i < length; i++)
                {
                    weaponIconBase.GetChild(i).GetComponent<Image>().enabled = false;
                }
                Weapon2ColorSprite = GetSpriteByColor(ItemQuality.white);
            }

            HeroLevel = heroData.HeroLevel;
            PlayerProfile.Instance.GetHero(heroData.HeroId);
            // Runs after the weapon sprites are assigned, so each WeaponImageResize works on the
            // new images.
            var waImageResizes = GetComponentsInChildren<WeaponImageResize>();
            foreach (var item in waImageResizes)
            {
                item.Resize();
            }

            var tarots = heroData.TarotList;
            // A missing tarot list is treated as empty, so every tarot slot gets hidden below.
            if (tarots == null)
            {
                tarots = new List<string>();
            }
            // Child 0 is the template for new slots, so tarotTrans must keep at least one child.
            var tarotItem = tarotTrans.GetChild(0).gameObject;
            int tarotItemCount = tarotTrans.childCount;
            // Slots are only added, never removed: with 2 children and 4 tarots, 2 clones are made
            // and 4 slots are filled.
            if (tarots.Count > tarotItemCount)
            {
                var addCounter = tarots.Count - tarotTrans.childCount;
                for (var i = 0; i < addCounter; i++)
                {
                    var t = Instantiate(tarotItem);
                    t.transform.SetParent(tarotTrans);
                    t.transform.localScale = Vector3.one;
                    tarotItemCount++;
                }
            }


            for (var i = 0; i < tarotItemCount; i++)
            {
                Transform tarotTransTmp = tarotTrans.GetChild(i);
                Transform tarotIconTrans = tarotTransTmp.GetChild(0);
                // Slots past the tarot count have their icon disabled and are deactivated, so 1
                // tarot in 3 slots leaves slots 1 and 2 hidden.
                if (i < tarots.Count)
                {
                    tarotIconTrans.GetComponent<Image>().enabled = true;

                    var ability1 = ConfigManager.Instance.GetAbility("Tarot/tarot_abilities", tarots[i]);
                    var str = LocalizationManager.Translate(ability1.Key + GameConfig.DescriptionSuffix);
                    tarotIconTrans.GetComponent<PauseUISelectAbilityItemController>().description = str;
                    var icon = ability1["AbilityTexture"];
                    tarotIconTrans.GetComponent<Image>().sprite = AssetBundleManager.LoadAsset<Sprite>(icon.Value);
                }
                else
                {
                    tarotIconTrans.GetComponent<Image>().enabled = false;
                    tarotTransTmp.gameObject.SetActive(false);
                }
            }

            var ornaments = heroData.Ornaments;
            var ornamentItem = ornamentTrans.GetChild(0).gameObject;
            int ornamentItemCount = ornamentTrans.childCount;
            var ornamentList = new List<Inventory>();
            // Ornament entries that are null or have Slot -1 are dropped before counting. When the
            // array itself is null, no slots are added and every existing slot is blanked.
            if (ornaments != null)
            {
                for (int i = 0; i < ornaments.Length; i++)
                {
                    var item = ornaments[i];
                    if (item != null && item.Slot != -1)
                    {
                        ornamentList.Add(item);
                    }
                }

                if (ornamentList.Count > ornamentItemCount)
                {
                    var addCounter = ornamentList.Count - ornamentItemCount;
                    for (var i = 0; i < addCounter; i++)
                    {
                        var o = Instantiate(ornamentItem);
                        o.transform.SetParent(ornamentTrans);
                        o.transform.localScale = Vector3.one;
                        ornamentItemCount++;
                    }
                }
            }

            for (var i = 0; i < ornamentItemCount; i++)
            {
                Transform ornamentTransTmp = ornamentTrans.GetChild(i);
                Image ornamentIconImage = ornamentTransTmp.GetComponent<Image>();
                Text countText = ornamentTransTmp.Find("Text").GetComponent<Text>();
                if (i < ornamentList.Count)
                {
                    ornamentIconImage.enabled = true;

                    // Each ornament's description comes from the first ability of its slot's
                    // ornament data.
                    OrnamentData ability1 = ConfigManager.Instance.GetOrnamentData(ornamentList[i].Slot);
                    var str = LocalizationManager.Translate(ability1.Abilities[0] + GameConfig.DescriptionSuffix);
                    ornamentTransTmp.GetComponent<PauseUISelectAbilityItemController>().description = str;
                    var icon = ability1.Texture;
                    ornamentIconImage.sprite = AssetBundleManager.LoadAsset<Sprite>(icon);

                    // The count label shows only for stacks of more than one item, so 3 items show
                    // "3" and a single item shows nothing.
                    if (ornamentList[i].Items.Count > 1)
                    {
                        countText.text = ornamentList[i].Items.Count.ToString();
                    }
                    else
                    {
                        countText.text = "";
                    }
                }
                else
                {
                    ornamentIconImage.enabled = false;
                    countText.text = "";
                }
            }
        }

        /// <summary>
        /// Maps an item quality to its background; any quality not listed returns null, which
        /// clears the bound sprite.
        /// </summary>
        private Sprite GetSpriteByColor(ItemQuality color)
        {
            Sprite colorSprite = null;
            switch (color)
            {
                case ItemQuality.white:
                    colorSprite = whitebg;
                    break;
                case ItemQuality.green:
                    colorSprite = greenbg;
                    break;
                case ItemQuality.blue:
                    colorSprite = bluebg;
                    break;
                case ItemQuality.purple:
                    colorSprite = purplebg;
                    break;
                case ItemQuality.golden:
                    colorSprite = goldenbg;
                    break;
            }
            return colorSprite;
        }

        /// <summary>
        /// Inspector-assigned containers: the weapon transforms each hold an "icons" child, and the
        /// tarot and ornament transforms hold their template slots.
        /// </summary>
        public Transform weapon1IconTrans;
        public Transform weapon2IconTrans;

        public Transform tarotTrans;
        public Transform ornamentTrans;

        private WeaponItem _weapon1d;
        private WeaponItem _weapon2d;

        /// <summary>
        /// The clicked widget is passed along so the info toast can be placed next to it.
        /// </summary>
        public void OnWeapon1Clicked(GameObject gameObject)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            ShowWeaponInfo(_weapon1d, gameObject);
        }

        public void OnWeapon2Clicked(GameObject gameObject)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);
            ShowWeaponInfo(_weapon2d, gameObject);
        }
        private void ShowWeaponInfo(WeaponItem weaponData, GameObject gameObject)
        {
            // An empty weapon slot ignores clicks.
            if (weaponData == null)
                return;
            // The toast is parented to the nearest enclosing canvas, so this window must sit under
            // a Canvas.
            Canvas canvas = GetComponentInParent<Canvas>();
            WeaponInfoToast toast = WeaponInfoToast.Create(weaponData, canvas.transform);
            toast.SetWeaponInfo(weaponData);

            RectTransform rt = gameObject.GetComponent<RectTransform>();
            Vector3[] v = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
            // order, so v[2] is the widget's top-right corner.
            rt.GetWorldCorners(v);
            // An offset of 10 canvas units in x and y is converted to world space, so the gap
            // scales with the canvas.
            Vector3 canvasScale = canvas.transform.localToWorldMatrix.MultiplyVector(new Vector3(10, 10, 0));
            toast.SetPosition(v[2] + canvasScale, new Vector2(1, 1));
        }
    }
}
