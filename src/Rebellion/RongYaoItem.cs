/*
 * Drives one honor-medal entry in the honor list. It shows how far the player's medal total has
 * progressed toward the entry's threshold, lets the player claim the reward once PlayerData
 * reports it claimable, and then shows what was granted. RongYaoUI calls SetData with the config,
 * itself and the two button sprites; later refreshes call SetData with the config alone and keep
 * the earlier UI and sprites. A click either hands a hero-choice reward to RongYaoUI's picker or
 * requests the reward from PlayerData, and both routes come back to GetAwardSuccess, which redraws
 * the entry and opens the reward window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// Expects child objects "bn", "bar" and "bn/hasget" under its own transform; they are looked
    /// up the first time SetData runs.
    /// </summary>
    public class RongYaoItem : MonoBehaviour
    {
        private RongYaoItemConfig conf;
        private GameObject mGetBn;
        private Image progress;
        private Button mBn;
        private Image mImg;
        /// <summary>
        /// Guards InitBn so the lookups and the click listener are set up once, and tells OnDestroy
        /// whether there is a listener to remove.
        /// </summary>
        private bool mInitBn = false;
        private Sprite light;
        private Sprite normal;
        private RongYaoUI rongYaoUI;

        private void OnDestroy()
        {
            if (mInitBn)
            {
                mBn.onClick.RemoveAllListeners();
            }
        }

        public void SetData(RongYaoItemConfig _conf, RongYaoUI _ui = null, Sprite _light = null, Sprite _normal = null)
        {
            // Must run first, because every view field used below is assigned there.
            InitBn();
            conf = _conf;
            // Null arguments leave the earlier values in place, which is how the refresh from
            // GetAwardSuccess keeps the UI link and sprites.
            if (_ui != null)
            {
                rongYaoUI = _ui;
            }
            if (_light != null)
            {
                light = _light;
            }
            if (_normal != null)
            {
                normal = _normal;
            }
            var rongyaoData = ModuleLocator.Get<PlayerData>();
            // The claimed mark is shown exactly when this medal has already been received.
            bool isReceive = rongyaoData.HasMedal(conf.Id);
            mGetBn.SetActive(isReceive);

            int curCount = rongyaoData.Medal;

            // The bar shows progress within this tier only, measured from the previous tier's
            // count: with a previous count of 60, this count of 100 and 75 medals held, the fill
            // is (75 - 60) / 40 = 0.375.
            float amount = 0f;
            if (curCount >= conf.Count)
            {
                amount = 1.0f;
            }
            else if (conf.Id == 1)
            {
                // Id 1 has no previous tier, so progress counts from zero: 30 medals toward 60
                // gives 0.5.
                amount = (float)curCount / conf.Count;
            }
            else
            {
                var preConf = ConfigManager.Instance.GetRongYaoConfig(conf.Id - 1);
                // If the previous config is missing, or the total has not passed its count, the
                // fill stays at 0.
                if (preConf != null)
                {
                    if (curCount > preConf.Count)
                    {
                        amount = (float)(curCount - preConf.Count) / ((conf.Count - preConf.Count) * 1.0f);
                    }
                }
            }
            progress.fillAmount = amount;
            // The lit sprite marks a full but unclaimed tier; a claimed tier switches to the
            // normal sprite, and a partial unclaimed tier keeps whatever sprite the image already
            // has.
            if (!isReceive)
            {
                if (amount >= 1.0f)
                {
                    mImg.sprite = light;
                }
            }
            else
            {
                mImg.sprite = normal;
            }
        }

        private void InitBn()
        {
            if (mInitBn)
            {
                return;
            }
            mBn = transform.Find("bn").GetComponent<Button>();
            mBn.onClick.AddListener(() =>
            {
                OnClickBn();
            });
            progress = transform.Find("bar").GetComponent<Image>();
            mGetBn = transform.Find("bn/hasget").gameObject;
            mInitBn = true;
            // The sprite swaps in SetData change the button's own Image.
            mImg = mBn.GetComponent<Image>();
        }

        private void OnClickBn()
        {
            // Clicks before the first SetData do nothing.
            if (conf != null)
            {
                var ryData = ModuleLocator.Get<PlayerData>();
                // PlayerData decides claimability; the bar fill alone does not gate the claim.
                bool canGet = ryData.IsMedalClaimable(conf.Id); // 当前荣耀满足的 

                if (canGet)
                {
                    // Hero rewards need a choice first, so the request is deferred to RongYaoUI's
                    // picker, which later calls GetAwardSuccess with the chosen hero; every other
                    // type is requested directly with -1 as the hero id.
                    if ((ConfigManager.RongYaoAwardType)conf.AwardType == ConfigManager.RongYaoAwardType.Hero)
                    {
                        rongYaoUI.ShowChooseHeroPanel(conf.Id);
                    }
                    else
                    {
                        ryData.ReceiveHonorReward(conf, GetAwardCallback, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Called after a successful claim, either from GetAwardCallback here or from RongYaoUI for
        /// hero choices. It first reruns SetData so the entry shows the claimed state, then builds
        /// the reward shown in the OpenBox window from the config's award type, and finally asks
        /// GameUI to refresh the honor display.
        /// </summary>
        public void GetAwardSuccess(int heroConfigId = -1, List<HeroRecord> items = null)
        {
            SetData(conf);
            switch ((ConfigManager.RongYaoAwardType)conf.AwardType)
            {
                case ConfigManager.RongYaoAwardType.Gold:
                    {
                        // Currency rewards are shown as a single record whose Level carries the
                        // amount from conf.Award.
                        var item = new HeroRecord();
                        item.Hero = RewardType.gold;
                        item.Level = conf.Award;
                        OpenBoxUIHandle(item);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.Diamond:
                    {
                        var item = new HeroRecord();
                        item.Hero = RewardType.diamond;
                        item.Level = conf.Award;
                        OpenBoxUIHandle(item);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.FreeHero:
                    {
                        // List rewards pass the granted records through; FreeHero uses item type
                        // 0, GetHero and RandHero 1, and HeroItem -1.
                        OpenBoxUIHandle(items, 0);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.GetHero:
                    {
                        OpenBoxUIHandle(items, 1);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.RandHero:
                    {
                        OpenBoxUIHandle(items, 1);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.OpenSystem:
                    {
                        // Unlocked systems use the config Id as HeroId and the description as the
                        // display name; OpenBoxUIHandle also hooks the window close for this type.
                        var item = new HeroRecord();
                        item.Hero = RewardType.OpenSystem;
                        item.HeroId = conf.Id;
                        item.Level = 0;
                        item.HeroName = conf.Desc;
                        OpenBoxUIHandle(item);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.OpenHero:
                    {
                        var item = new HeroRecord();
                        item.Hero = RewardType.OpenHero;
                        item.Level = 0;
                        item.HeroId = conf.Award;
                        ConfigManager.Instance.GetHeroData(conf.Award);
                        item.HeroName = conf.Desc;
                        OpenBoxUIHandle(item);
                        // After a hero unlock, the base is told to refresh which heroes are open.
                        BasementController.Instance.UpdateHeroOpen();
                        break;
                    }
                case ConfigManager.RongYaoAwardType.DoubleBoxCoin:
                    {
                        var item = new HeroRecord();
                        item.Hero = RewardType.DoubleBoxCoin;
                        item.Level = conf.Award;
                        OpenBoxUIHandle(item);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.DailyChallengeTicket:
                    {
                        var item = new HeroRecord();
                        item.Hero = RewardType.DailyChallengeTicket;
                        item.Level = conf.Award;
                        OpenBoxUIHandle(item);
                        break;
                    }

                case ConfigManager.RongYaoAwardType.Hero:
                    {
                        var item = new HeroRecord();
                        item.Hero = RewardType.hero;
                        // heroConfigId is the hero chosen in RongYaoUI's picker; the -1 default
                        // appears when the local callback path is used.
                        item.HeroId = heroConfigId;
                        item.Level = conf.Award;
                        OpenBoxUIHandle(item);
                        break;
                    }
                case ConfigManager.RongYaoAwardType.HeroItem:
                    {
                        OpenBoxUIHandle(items, -1);
                        break;
                    }
                default:
                    break;
            }
            GameUI.Instance.ShowChangeRongYao();
        }

        /// <summary>
        /// Both overloads open the OpenBox window in the base's window container; this one fills it
        /// with a list and an item type.
        /// </summary>
        private void OpenBoxUIHandle(List<HeroRecord> items, int itemType)
        {
            var openBoxUI = Singleton<WindowManager>.Instance.OpenWindow(WindowId.OpenBox, BasementController.Instance.WindowContainer, 0.8f).GetComponent<OpenBoxUI>();
            openBoxUI.SetItems(items, itemType);
        }

        private void OpenBoxUIHandle(HeroRecord item)
        {
            var openBoxUI = Singleton<WindowManager>.Instance.OpenWindow(WindowId.OpenBox, BasementController.Instance.WindowContainer, 0.8f).GetComponent<OpenBoxUI>();
            openBoxUI.SetItem(item);
            if (item.Hero == RewardType.OpenSystem)
            {
                // The unlock follow-up waits until the player closes the reward window.
                openBoxUI.WindowClosedEvent += OpenBoxUIWindowClosedEvent;
            }
        }

        /// <summary>
        /// Maps this entry's config Id to the system it unlocks; Ids not listed fall back to Forge.
        /// It then closes the honor window, records the system with PlayerData, refreshes
        /// notifications and sends the base to the unlocked system. It reads conf and rongYaoUI, so
        /// both must still be set when the window closes.
        /// </summary>
        private void OpenBoxUIWindowClosedEvent(WindowId window)
        {
            PropType openSystemType = PropType.Forge;
            switch (conf.Id)
            {
                case 2:
                    openSystemType = PropType.Forge;
                    break;
                case 4:
                    openSystemType = PropType.Achievement;
                    break;
                case 8:
                    openSystemType = PropType.SelectPet;
                    break;
                case 10:
                    openSystemType = PropType.DailyChallenge;
                    break;
                case 15:
                    openSystemType = PropType.Collections;
                    break;
                case 31:
                    openSystemType = PropType.LuckyDraw;
                    break;
                case 40:
                    openSystemType = PropType.GameEntry;
                    break;
                case 50:
                    openSystemType = PropType.SwitchGameMode;
                    break;
            }
            rongYaoUI.CloseWindow();
            ModuleLocator.Get<PlayerData>().AddTrackedEntity(openSystemType);
            BasementController.Instance.UpdateAllNotifications();
            BasementController.Instance.LookOpenSystem(openSystemType);
        }

        /// <summary>
        /// Adapter for ReceiveHonorReward's callback; the hero id keeps its -1 default.
        /// </summary>
        private void GetAwardCallback(List<HeroRecord> items)
        {
            GetAwardSuccess(items: items);
        }
    }

    /// <summary>
    /// Plain data for one honor tier, marked Serializable so Unity's serializer can fill the public
    /// fields: Count is the medal total that completes the tier, AwardType is cast to
    /// ConfigManager.RongYaoAwardType, and Award carries the amount or hero id depending on that
    /// type.
    /// </summary>
    [System.Serializable]
    public class RongYaoItemConfig
    {
        public int Id;
        public string Name;
        public int Count;
        public string Desc;
        public int AwardType;
        public int Award;
    }

    /// <summary>
    /// Wrapper holding all tiers in one array field.
    /// </summary>
    [System.Serializable]
    public class RongYaoItemConfigArray
    {
        public RongYaoItemConfig[] configArray;
    }
}
