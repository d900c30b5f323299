/*
 * Honor window: shows the player's name, avatar and medal total, binds one RongYaoItem per child
 * of the right-hand list to the config at the same position, and scrolls to the first unclaimed
 * tier. It also owns the hero picker that hero-choice rewards open: an item calls
 * ShowChooseHeroPanel, RongYaoChooseHeroItem entries report the pick through OnClickChooseHero,
 * and the confirm button requests the reward and routes the result back to the item through
 * rongyaoItemDict.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Rebellion
{
    public sealed class RongYaoUI : WindowBase
    {
        private ScrollRect scroll;
        private Transform rightItems;
        /// <summary>
        /// Maps config Id to its list entry so the hero-reward callback can find the entry that
        /// opened the picker; rebuilt by UpdateUI.
        /// </summary>
        private Dictionary<int, RongYaoItem> rongyaoItemDict = new Dictionary<int, RongYaoItem>();
        private int rongyaCount;
        public Sprite lightBnSp;
        public Sprite normalBnSp;
        /// <summary>
        /// Config Id of the tier whose picker is open; set by ShowChooseHeroPanel and read on
        /// confirm and in the callback.
        /// </summary>
        private int curOpenHeroConfigId;
        /// <summary>
        /// Used as the hero id if the player confirms without clicking a hero.
        /// </summary>
        private int chooseHeroId = 10001;
        private GameObject chooseHeroPanel;
        private Button enterBn;
        private Button cancelBn;

        // Use this for initialization
        void Start()
        {
            RawImage head = transform.Find("Scroll View/Viewport/Content/LeftPanel/head").GetComponent<RawImage>();
            Text name = transform.Find("Scroll View/Viewport/Content/LeftPanel/name").GetComponent<Text>();
            TextMeshProUGUI count = transform.Find("Scroll View/Viewport/Content/LeftPanel/count").GetComponent<TextMeshProUGUI>();
            var publicData = ModuleLocator.Get<LoginManager>();
            name.text = publicData.Nickname;
            // The avatar texture arrives through a callback, so the image is checked again before
            // use.
            publicData.LoadTexture(publicData.Avatar, (texture2d) =>
            {
                if (head != null)
                {
                    head.texture = texture2d;
                }
            });
            var ryData = ModuleLocator.Get<PlayerData>();
            rongyaCount = ryData.Medal;
            count.text = rongyaCount.ToString();
            scroll = transform.Find("Scroll View").GetComponent<ScrollRect>();
            rightItems = transform.Find("Scroll View/Viewport/Content/Right/list");
            // Binds the list before the picker buttons are wired; the items only need this window
            // reference.
            UpdateUI();
            // choose hero
            chooseHeroPanel = transform.Find("ChooseHero").gameObject;
            enterBn = transform.Find("ChooseHero/Button").GetComponent<Button>();
            enterBn.onClick.AddListener(() =>
            {
                OnClickChooseHeroEnterBn();
            });
            cancelBn = transform.Find("ChooseHero/bg/Button2").GetComponent<Button>();
            cancelBn.onClick.AddListener(() =>
            {
                OnClickChooseHeroCancelBn();
            });

            // 滚动到最佳位置
            Transform tran = transform.Find("Scroll View/Viewport/Content");
            // Scrolls so the first unclaimed tier is in view, shifting 400 units per tier: a first
            // unclaimed id of 3 gives -400 - 2 * 400 = -1200. Ids of 1 or less leave the content
            // where it is.
            int cnt = ryData.GetFirstUnclaimedHonorId();
            if (cnt > 1)
            {
                float posX = -400 - (cnt - 1) * 400;
                var pos = tran.localPosition;
                pos.x = posX;
                tran.localPosition = pos;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            enterBn.onClick.RemoveAllListeners();
            cancelBn.onClick.RemoveAllListeners();
        }

        private void UpdateUI()
        {
            // Child i is paired with config i by position, so the list order must match the config
            // order; Dictionary.Add throws if two configs share an Id.
            int cnt = rightItems.childCount;
            var rongyaoConfigs = ConfigManager.Instance.GetAllRongYaoConfig();

            rongyaoItemDict.Clear();
            for (int i = 0; i < cnt; i++)
            {
                Transform tran = rightItems.GetChild(i);
                var rongyaoConfig = rongyaoConfigs[i];
                int id = rongyaoConfig.Id;
                RongYaoItem item = tran.GetComponent<RongYaoItem>();
                item.SetData(rongyaoConfig, this, lightBnSp, normalBnSp);
                rongyaoItemDict.Add(id, item);
            }
        }

        /// <summary>
        /// Reuses the children of the picker's content as hero entries: extras beyond the hero
        /// count are hidden, and missing ones are cloned from the first child with their toggle
        /// off. The first heros.Count children are then shown and bound to the leveled heroes in
        /// order.
        /// </summary>
        public void ShowChooseHeroPanel(int configId)
        {
            chooseHeroPanel.SetActive(true);
            curOpenHeroConfigId = configId;
            Debug.Log($"_chooseHeroConfigId:{curOpenHeroConfigId}");
            var scrollTrans = chooseHeroPanel.transform.Find("Scroll View/Viewport/Content");
            var go = scrollTrans.GetChild(0).gameObject;
            var playerData = ModuleLocator.Get<PlayerData>();
            var heros = playerData.GetLeveledHeroes();
            if (heros.Count < scrollTrans.childCount)
            {
                for (int i = 0; i < scrollTrans.childCount; i++)
                {
                    if (i >= heros.Count)
                    {
                        scrollTrans.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
            else if (heros.Count > scrollTrans.childCount)
            {
                int d = heros.Count - scrollTrans.childCount;
                for (int i = 0; i < d; i++)
                {
                    GameObject obj = Instantiate(go);
                    obj.transform.SetParent(scrollTrans);
                    obj.GetComponent<Toggle>().isOn = false;
                }
            }

            for (int i = 0; i < heros.Count; i++)
            {
                scrollTrans.GetChild(i).gameObject.SetActive(true);
                var item = scrollTrans.GetChild(i).GetComponent<RongYaoChooseHeroItem>();
                item.SetHero(heros[i].HeroId, this);
            }
        }

        public void OnClickChooseHero(int heroconfigId)
        {
            chooseHeroId = heroconfigId;
        }

        private void OnClickChooseHeroEnterBn()
        {
            chooseHeroPanel.SetActive(false);
            var conf = ConfigManager.Instance.GetRongYaoConfig(curOpenHeroConfigId);
            var ryData = ModuleLocator.Get<PlayerData>();
            // Confirming closes the picker and requests the reward with the chosen hero.
            ryData.ReceiveHonorReward(conf, GetAwardCallback, chooseHeroId);
        }

        private void GetAwardCallback(List<HeroRecord> items)
        {
            // The returned items are ignored; the entry rebuilds the hero reward from the chosen
            // hero id.
            rongyaoItemDict[curOpenHeroConfigId].GetAwardSuccess(chooseHeroId);
        }

        private void OnClickChooseHeroCancelBn()
        {
            chooseHeroPanel.SetActive(false);
        }
    }
}
