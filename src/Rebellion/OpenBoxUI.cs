/*
 * Runs a reward-opening window. A caller passes a list of reward records, and a box skeleton
 * animation either plays or is skipped. A full-screen mask then fades, and each click reveals one
 * reward on a single enlarged card before a final grid shows them all. SetItems picks the box and
 * starts the sequence, and the Spine completion callback or a click reaches OpenBox, which runs
 * once because of isOpened. Update then routes clicks to ShowNext while isRevealing is set, and
 * currentIndex tracks progress for both ShowCurrentReward and ShowNext. Hero rewards also send six
 * icons toward a parts bar that counts up from the old total.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Spine.Unity;
using Spine;
using Rebellion.AssetBundles;

namespace Rebellion
{
    public sealed class OpenBoxUI : WindowBase
    {
        private Transform contentRoot;
        private GameObject itemTemplate;
        private GameObject closeButton;
        private Image maskImage;
        private GameObject showOne;
        private TMPro.TextMeshProUGUI remainText;
        /// <summary>
        /// Index of the next reward to reveal. ShowCurrentReward reads it and then advances it, and
        /// ShowNext compares it with the list size. ShowNext pushes it past Count once the summary
        /// grid is shown, so the following click closes the window.
        /// </summary>
        private int currentIndex = 0;
        private List<HeroRecord> rewards;
        private SkeletonGraphic boxGraphic;
        private GameObject background;
        private Image heroBarFill;
        private Text heroBarText;
        private Image heroBarIcon;
        private GameObject heroBar;
        /// <summary>
        /// Set once the mask fade ends or is skipped; from then on, clicks advance through the
        /// rewards instead of opening the box.
        /// </summary>
        private bool isRevealing;
        /// <summary>
        /// Guards OpenBox so its body runs once, since both the Spine completion event and a click
        /// can call it.
        /// </summary>
        private bool isOpened;

        private void Start()
        {
            InitReferences();
        }
        /// <summary>
        /// Resolves all child references by fixed hierarchy paths. The first child of the scroll
        /// content doubles as the template that the summary grid clones.
        /// </summary>
        private void InitReferences(){
            contentRoot = transform.Find("Scroll View/Viewport/Content");
            itemTemplate = contentRoot.GetChild(0).gameObject;
            closeButton = transform.Find("CloseButton").gameObject;
            maskImage = transform.Find("Mask").GetComponent<Image>();
            showOne = transform.Find("ShowOne").gameObject;
            remainText = transform.Find("TextRemain").GetComponent<TMPro.TextMeshProUGUI>();
            background = transform.Find("bg").gameObject;
            var heroBarRoot = showOne.transform.Find("ShowHeroBar");
            heroBar = heroBarRoot.gameObject;
            heroBarFill = heroBarRoot.Find("bar").GetComponent<Image>();
            heroBarIcon = heroBarRoot.Find("icon").GetComponent<Image>();
            heroBarText = heroBarRoot.Find("Text").GetComponent<Text>();
        }

        /// <summary>
        /// 单个开合
        /// </summary>
        public void SetItem(HeroRecord reward)
        {
            var rewardList = new List<HeroRecord>();
            rewardList.Add(reward);
            SetItems(rewardList, -1);
        }

        /// <summary>
        /// boxType 0：普通宝箱，1：金宝箱，-1：全部打开
        /// </summary>
        public void SetItems(List<HeroRecord> rewardList, int boxType)
        {
            // SetItems can run before Start on a freshly created window, so references are
            // resolved here while the template is still unset.
            if (itemTemplate == null)
            {
                InitReferences();
            }
            // An empty or null list closes the window at once instead of opening an empty box.
            if (rewardList == null || rewardList.Count == 0)
            {
                CloseWindow();
                return;
            }
            rewards = rewardList;
            // Type 0 uses the normal box skeleton; any other value, including -1, takes the gold
            // box.
            if (boxType == 0)
            {
                boxGraphic = transform.Find("normal_box").GetComponent<SkeletonGraphic>();
            }
            else
            {
                boxGraphic = transform.Find("gold_box").GetComponent<SkeletonGraphic>();
            }
            // Only types 0 and 1 play the opening animation and wait for its completion event.
            // Other values go straight to OpenBox, which hides the box and starts the mask fade.
            if (boxType == 0 || boxType == 1)
            {
                boxGraphic.color = Color.white;
                boxGraphic.gameObject.SetActive(true);
                boxGraphic.AnimationState.SetAnimation(0, "2", false);
                boxGraphic.AnimationState.Complete += this.OnBoxAnimationComplete;
                remainText.gameObject.SetActive(true);
            }
            else
            {
                remainText.gameObject.SetActive(false);
                OpenBox(true);
            }
            // Counts the rewards still hidden after the first one: three rewards show 2 here.
            remainText.text = string.Format(LocalizationManager.Translate("open_box_remain_text"), rewards.Count - 1);
        }

        /// <summary>
        /// Called by the Spine state each time an animation completes. After the switch to a
        /// looping animation it keeps firing on every loop, and OpenBox ignores those calls through
        /// isOpened.
        /// </summary>
        private void OnBoxAnimationComplete(Spine.TrackEntry entry)
        {
            boxGraphic.AnimationState.SetAnimation(0, "4", true);
            OpenBox(true);
        }

        /// <summary>
        /// When animate is true, the mask fades over half a second and revealing starts in the
        /// tween callback. When it is false, the faded colour is set at once and the first reward
        /// appears in the same frame; this is how a click skips the box animation.
        /// </summary>
        private void OpenBox(bool animate = true)
        {
            if (isOpened == true)
            {
                return;
            }
            isOpened = true;
            boxGraphic.gameObject.SetActive(false);

            maskImage.gameObject.SetActive(true);
            background.SetActive(true);

            // An alpha of 0.01 rather than 0 leaves the mask nearly transparent while it stays
            // active.
            Color fadedColor = new Color(1f, 1f, 1f, 0.01f);
            if (animate == true)
            {
                maskImage.DOColor(fadedColor, 0.5f).OnComplete(OnMaskFaded);
            }
            else
            {
                maskImage.color = fadedColor;
                isRevealing = true;
                currentIndex = 0;
                ShowCurrentReward();
            }
        }

        private void OnMaskFaded()
        {
            isRevealing = true;
            currentIndex = 0;
            ShowCurrentReward();
        }
        /// <summary>
        /// Once the reveal has started, a left click advances it. Before that, a click forces the
        /// box open without the fade. Extra clicks during an animated fade do nothing, because
        /// OpenBox has already set isOpened.
        /// </summary>
        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (isRevealing == true)
                {
                    ShowNext();
                    return;
                }
                OpenBox(false);
            }
        }
        /// <summary>
        /// There are three cases by currentIndex. An unseen reward is shown; an index of exactly
        /// Count with more than one reward shows the summary grid and pushes the index past Count;
        /// anything else closes. With 3 rewards, clicks show indices 1 and 2, then the grid at 3,
        /// then close at 4. With 1 reward, the click after it closes directly and skips the grid.
        /// </summary>
        private void ShowNext()
        {
            if (currentIndex <= rewards.Count - 1)
            {
                ShowCurrentReward();
            }
            else if (currentIndex == rewards.Count && rewards.Count > 1)
            {
                currentIndex = currentIndex + 1;
                boxGraphic.color = Color.gray;
                boxGraphic.gameObject.SetActive(false);
                maskImage.gameObject.SetActive(false);
                ShowAllRewards(rewards);
            }
            else
            {
                CloseWindow();
            }
        }
        /// <summary>
        /// Icons created by SpawnIcons that are still in flight. ShowCurrentReward clears them
        /// before showing a new reward so stray icons do not linger.
        /// </summary>
        private List<GameObject> flyingIcons = new List<GameObject>();
        /// <summary>
        /// These shape the Bezier control point. curveForward sets how far along the straight path
        /// the control point sits, and curveSide sets how far it is pushed sideways, both as
        /// fractions of the path vector.
        /// </summary>
        private float curveForward = 0.8f;
        private float curveSide = 0.5f;
        private void ShowCurrentReward()
        {
            // Stopping coroutines cancels the previous reward's pending icon bursts and bar
            // counting, so each click starts from a clean state.
            this.StopAllCoroutines();
            if (flyingIcons.Count > 0)
            {
                // The index steps back after each removal so the element shifted into slot i is
                // checked next.
                for (int i = 0; i < flyingIcons.Count; i++)
                {
                    if (flyingIcons[i] != null)
                    {
                        flyingIcons[i].SetActive(false);
                        flyingIcons.RemoveAt(i);
                        i--;
                    }
                }
            }
            // The card is filled while inactive and set to zero scale, then made active and grown
            // to double size at the end of the method.
            DOTween.Kill(showOne, false);
            showOne.SetActive(false);
            HeroRecord reward = rewards[currentIndex];
            FillItem(showOne, reward);
            showOne.transform.localScale = Vector3.zero;
            // The remaining count is computed before the index advances: with 3 rewards, index 0
            // shows 2, index 1 shows 1 and index 2 shows 0.
            remainText.text = string.Format(LocalizationManager.Translate("open_box_remain_text"), (rewards.Count - 1) - currentIndex);
            ++currentIndex;
            heroBar.SetActive(false);
            // Hero rewards show a parts bar that starts at the count before this reward. With 25
            // parts owned and 5 gained, the bar starts at 20; if the next level needs 40, it reads
            // 20/40 and fills to 0.5.
            if (reward.Hero == RewardType.hero)
            {
                PlayerData playerData = ModuleLocator.Get<PlayerData>();
                int level = playerData.FindHeroById(reward.HeroId).Level;
                int totalParts = playerData.HeroPartsCounts[reward.HeroId];
                int gained = reward.Level;
                int previousParts = totalParts - gained;
                int nextThreshold;
                // A missing threshold key leaves nextThreshold at 0 through TryGetValue.
                ServerSettings.ScoreThresholds.TryGetValue(level + 1, out nextThreshold);
                // At level 0 the bar shows the count against a dash with a full fill instead of a
                // ratio.
                if (level == 0)
                {
                    heroBarText.text = previousParts + "/-";
                    heroBarFill.fillAmount = 1f;
                }
                else
                {
                    float ratio = (float)previousParts / (float)nextThreshold;
                    // The fill is capped at 1 when the previous count already exceeds the
                    // threshold.
                    if (ratio > 1f)
                    {
                        ratio = 1f;
                    }
                    heroBarText.text = previousParts + "/" + nextThreshold;
                    heroBarFill.fillAmount = ratio;
                }
                // SetAllDirty forces both graphics to rebuild with their new values.
                heroBarText.SetAllDirty();
                heroBarFill.SetAllDirty();
                heroBar.SetActive(true);
                Transform sourceIcon = showOne.transform.Find("info/Icon");
                // The icons start at the card's icon image and fly to the bar's icon.
                this.StartCoroutine(SpawnIcons(sourceIcon, heroBarIcon.transform, reward));
            }
            
            showOne.SetActive(true);
            showOne.transform.DOScale(new Vector3(2f, 2f, 1f), 0.5f);
        }
        /// <summary>
        /// Spawns six icons at the card icon and bursts each one to a random point within 150
        /// units, then hands each to FlyParticle. After 0.8 seconds it tweens the bar from the old
        /// count to the new one over one second.
        /// </summary>
        private IEnumerator SpawnIcons(Transform sourceIcon, Transform targetParent, HeroRecord reward)
        {
            var canvas = GetComponentInParent<Canvas>();
            int totalBeforeValue = ModuleLocator.Get<PlayerData>().HeroPartsCounts[reward.HeroId];
            int addExpFly = reward.Level;
            int beforeValue = totalBeforeValue - addExpFly;
            int barValue = beforeValue;
            int nextLevel = ModuleLocator.Get<PlayerData>().FindHeroById(reward.HeroId).Level;
            int nextLevelExp;
            ServerSettings.ScoreThresholds.TryGetValue(nextLevel + 1, out nextLevelExp);
            // This local function is driven by a 0-to-1 tween. With 20 before, 5 gained and
            // progress 0.5, the value is 20 + floor(2.5) = 22. It mirrors the bar rules of
            // ShowCurrentReward, including the dash for level 0 and the cap at 1.
            void RefreshHeroBar(float progress)
            {
                int value = barValue + Mathf.FloorToInt(addExpFly * progress);
                if (nextLevel == 0)
                {
                    heroBarText.text = value + "/-";
                    heroBarFill.fillAmount = 1;
                }
                else
                {
                    float fillAmount = (float)value / (float)nextLevelExp;
                    if (fillAmount > 1)
                        fillAmount = 1;
                    heroBarText.text = value + "/" + nextLevelExp;
                    heroBarFill.fillAmount = fillAmount;
                }
            }
            for (int i = 0; i < 6; i++)
            {
                // The delay staggers the curved flights by 0.1 seconds per icon, so the sixth icon
                // starts 0.5 seconds after its burst ends.
                float delay = i * 0.1f;
                Vector2 burstOffset = UnityEngine.Random.insideUnitCircle * 150;
                GameObject particle = new GameObject();
                flyingIcons.Add(particle);
                particle.layer = LayerMask.NameToLayer("UI");
                Image image = particle.AddComponent<Image>();
                image.sprite = heroBarIcon.sprite;
                image.SetNativeSize();
                particle.transform.position = sourceIcon.position;
                // The icon is reparented with its world position kept. Its local position is then
                // recomputed from the source icon with RectTransformUtility, using the canvas
                // camera.
                particle.transform.SetParent(targetParent, true);
                particle.transform.localScale = new Vector3(1, 1, 1);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(targetParent as RectTransform, sourceIcon.position, canvas.worldCamera, out Vector2 pos);
                particle.transform.localPosition = pos;
                Vector3 targetPosition = particle.transform.localPosition + (Vector3)(burstOffset);
                // FlyParticle receives the time at which the burst finished as its start, plus a
                // random turn direction so the icons curve both ways.
                particle.transform.DOLocalMove(targetPosition, 0.5f, false).OnComplete(() => {
                    this.StartCoroutine(this.FlyParticle(delay, Time.time, 0.3f, particle.transform.localPosition, targetParent, particle.transform, UnityEngine.Random.value > 0.5f, canvas));
                });
            }
            yield return new WaitForSeconds(0.8f);
            DOTween.To(() => 0, RefreshHeroBar, 1, 1);
        }
        
        /// <summary>
        /// Waits for delay, then moves the icon each frame along a quadratic curve from its burst
        /// point to the target parent's local origin. The curve parameter is (now - startTime -
        /// delay) / duration, which rises from 0 toward 1 over 0.3 seconds. Afterwards the icon
        /// shrinks to a tenth over half a second while pinned at the origin, then is destroyed and
        /// dropped from flyingIcons.
        /// </summary>
        private IEnumerator FlyParticle(float delay, float startTime, float duration, Vector3 startPosition, Transform targetParent, Transform particleTransform, bool clockwise, Canvas canvas)
        {
            yield return new WaitForSeconds(delay);
            while (Time.time < startTime + delay + duration)
            {

                Vector3 target = Vector3.zero;
                Vector3 direction = target - startPosition;
                // The perpendicular of the path is scaled by curveSide, and clockwise picks the
                // side. From (100,0) to the origin, the direction is (-100,0) and the clockwise
                // offset is (0,50). The control point is then (100,0) + (-80,0) + (0,50) =
                // (20,50).
                Vector3 sideOffset = clockwise ? new Vector3(direction.y * curveSide, -direction.x * curveSide) : new Vector3(-direction.y * curveSide, direction.x * curveSide);
                Vector3 controlPoint = startPosition + direction * curveForward + sideOffset;
                particleTransform.localPosition = QuadraticBezier(startPosition, controlPoint, target, (Time.time - startTime - delay) / duration);
                yield return null;
            }
            particleTransform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f).OnUpdate(() => {
                // Pins the icon at the origin during the shrink, since the loop exits before t
                // reaches exactly 1.
                particleTransform.localPosition = Vector3.zero;
            }).OnComplete(()=> {
                Destroy(particleTransform.gameObject);
                flyingIcons.Remove(particleTransform.gameObject);
            });
        }
        /// <summary>
        /// Two rounds of linear interpolation give the quadratic Bezier point. At t = 0.5 it equals
        /// 0.25 p0 + 0.5 p1 + 0.25 p2.
        /// </summary>
        private Vector3 QuadraticBezier(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            Vector3 first = (1 - t) * p0 + t * p1;
            Vector3 second = (1 - t) * p1 + t * p2;
            return (1 - t) * first + t * second;
        }

        /// <summary>
        /// Fills the scroll grid, reusing existing children (the template among them) before
        /// cloning new ones. Each cell pops in from zero to 1.5 scale after 0.2 seconds plus 0.2
        /// seconds per index. Its light animation starts at the per-index delay alone, so the third
        /// cell lights at 0.4 seconds and starts scaling at 0.6.
        /// </summary>
        private void ShowAllRewards(List<HeroRecord> rewardList)
        {
            remainText.text = "";
            showOne.SetActive(false);
            int existingCount = contentRoot.childCount;
            for (int count = rewardList.Count, i = 0; i < count; i++)
            {
                GameObject item = null;
                if (i < existingCount)
                {
                    item = contentRoot.GetChild(i).gameObject;
                }
                else
                {
                    // New clones are reset to unit scale after parenting, before the pop-in tween
                    // takes them from zero.
                    item = Instantiate(itemTemplate);
                    item.transform.SetParent(contentRoot);
                    item.transform.localScale = Vector3.one;
                }
                FillItem(item, rewardList[i]);
                item.SetActive(true);
                float delay = i * 0.2f;
                Transform cellTransform = item.transform;
                cellTransform.localScale = Vector3.zero;
                cellTransform.DOScale(1.5f, 0.5f).SetEase(Ease.OutExpo).SetDelay(delay + 0.2f);
                SkeletonGraphic lightAni = item.transform.Find("lightAni").GetComponent<SkeletonGraphic>();
                lightAni.gameObject.SetActive(false);
                this.StartCoroutine(DelayedPlay(lightAni, delay));
            }
        }

        /// <summary>
        /// Shows the skeleton object only after the delay, then plays its animation once.
        /// </summary>
        private IEnumerator DelayedPlay(SkeletonGraphic graphic, float delay)
        {
            yield return new WaitForSeconds(delay);
            graphic.gameObject.SetActive(true);
            graphic.AnimationState.SetAnimation(0, "animation", false);
        }

        /// <summary>
        /// Sets the icon, optional head or scroll image, amount and description on a card. The
        /// single card and every grid cell share this method, so both rely on the same child paths
        /// under info.
        /// </summary>
        private void FillItem(GameObject item, HeroRecord reward)
        {
            if (item == null)
            {
                return;
            }
            Image icon = item.transform.Find("info/Icon").GetComponent<Image>();
            Image head = item.transform.Find("info/head").GetComponent<Image>();
            Image scrollIcon = item.transform.Find("info/icon2").GetComponent<Image>();
            // The head and scroll images are hidden first and re-enabled only by the hero and
            // scroll cases, since cards are reused between rewards.
            head.gameObject.SetActive(false);
            scrollIcon.gameObject.SetActive(false);
            Text amountText = item.transform.Find("info/Amount").GetComponent<Text>();
            Transform desTransform = item.transform.Find("info/des");
            Text desText = null;
            if (desTransform != null)
            {
                desText = desTransform.GetComponent<Text>();
            }
            // Most cases also overwrite the record's HeroName with translated text, which the
            // description then shows. Cases that set no name keep whatever the record already
            // holds.
            switch (reward.Hero)
            {
                case RewardType.gold:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "jinbi2");
                    reward.HeroName = LocalizationManager.Translate("gold_des");
                    break;
                case RewardType.diamond:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "zuanshi");
                    reward.HeroName = LocalizationManager.Translate("diamond_des");
                    break;
                case RewardType.weapon:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "weapon");
                    reward.HeroName = LocalizationManager.Translate("weapon_part_des");
                    break;
                case RewardType.component:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "lingjian");
                    reward.HeroName = LocalizationManager.Translate("component_part_des");
                    break;
                case RewardType.ornament:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "ornament");
                    reward.HeroName = LocalizationManager.Translate("ornament_part_des");
                    break;

                case RewardType.hero:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "dikuang");
                    head.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "shophero_" + reward.HeroId);
                    head.gameObject.SetActive(true);
                    reward.HeroName = LocalizationManager.Translate("hero_part_des");
                    break;
                case RewardType.weaponScroll:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "scroll");
                    WeaponData weaponData = ConfigManager.Instance.GetWeaponData(reward.HeroId);
                    if (weaponData == null)
                    {
                        UnityEngine.Debug.LogError("no weaponData:" + reward.HeroId);
                    }
                    scrollIcon.sprite = AssetBundleManager.LoadAsset<Sprite>(weaponData.Texture);
                    scrollIcon.gameObject.SetActive(true);
                    FitImageWidth(scrollIcon, 60);
                    reward.HeroName = LocalizationManager.Translate("weapon_scroll_des");
                    break;
                case RewardType.componentScroll:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "scroll");
                    KVLib.KeyValue componentData = ConfigManager.Instance.GetRandomItemAbilityById(reward.HeroId);
                    if (componentData == null)
                    {
                        UnityEngine.Debug.LogError("no componentData:" + reward.HeroId);
                    }
                    scrollIcon.sprite = AssetBundleManager.LoadAsset<Sprite>(componentData["AbilityTexture"].Value);
                    scrollIcon.gameObject.SetActive(true);
                    FitImageWidth(scrollIcon, 60);
                    reward.HeroName = LocalizationManager.Translate("component_scroll_des");
                    break;
                case RewardType.ornamentScroll:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "scroll");
                    OrnamentData ornamentData = ConfigManager.Instance.GetOrnamentData(reward.HeroId);
                    if (ornamentData == null)
                    {
                        UnityEngine.Debug.LogError("no ornamentData:" + reward.HeroId);
                    }
                    scrollIcon.sprite = AssetBundleManager.LoadAsset<Sprite>(ornamentData.Texture);
                    scrollIcon.gameObject.SetActive(true);
                    FitImageWidth(scrollIcon, 60);
                    reward.HeroName = LocalizationManager.Translate("ornament_scroll_des");
                    break;
                case RewardType.DailyChallengeTicket:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "menpiao");
                    reward.HeroName = LocalizationManager.Translate("DailyChallengeTicket_des");
                    break;
                case RewardType.OpenSystem:
                    // Ids with no listed case keep the default sprite name.
                    string spriteName = "dikuang";
                    switch (reward.HeroId)
                    {
                        case 2:
                            spriteName = "铁匠";
                            break;
                        case 4:
                            spriteName = "成就";
                            break;
                        case 15:
                            spriteName = "图鉴";
                            break;
                        case 8:
                            spriteName = "宠物";
                            break;
                        case 10:
                            spriteName = "每日挑战";
                            break;
                        case 31:
                            spriteName = "赌博机";
                            break;
                        case 40:
                            spriteName = "深渊王座";
                            break;
                        case 50:
                            spriteName = "噩梦模式";
                            break;
                    }
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", spriteName);
                    break;

                case RewardType.OpenHero:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("hero_icon", "avatar_" + reward.HeroId);
                    break;
                case RewardType.DoubleBoxCoin:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "x2");
                    reward.HeroName = LocalizationManager.Translate("DoubleBoxCoin_des");
                    break;
                case RewardType.NormalBoxCoin:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "R");
                    break;
                case RewardType.GoldBoxCoin:
                    icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "GR");
                    break;
            }
            // The main icon is fitted to a width of 100, while scroll images are fitted to 60.
            FitImageWidth(icon, 100);
            // Level is shown as the amount only when it is positive; zero or less leaves the field
            // blank.
            if (reward.Level > 0)
            {
                amountText.text = reward.Level.ToString();
            }
            else
            {
                amountText.text = "";
            }
            if (desText != null)
            {
                desText.text = reward.HeroName;
            }
        }
        
        /// <summary>
        /// Sets the rect width and keeps the sprite's aspect ratio: a 200 by 50 sprite at width 100
        /// becomes 100 by 25.
        /// </summary>
        private void FitImageWidth(Image image, float width = 100f)
        {
            float spriteWidth = image.sprite.rect.size.x;
            float spriteHeight = image.sprite.rect.size.y;
            Vector2 size = new Vector2(width, spriteHeight * (width / spriteWidth));
            image.GetComponent<RectTransform>().sizeDelta = size;
        }
    }
}
