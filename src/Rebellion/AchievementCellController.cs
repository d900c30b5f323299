/*
 * Fills one achievement list cell from its flat position across the achievement groups, and shows
 * a claim button, a progress bar and a background that depend on the achievement's status. When
 * the claim button is used, it asks the achievement manager to grant the reward. It then launches
 * gold or diamond icons from the cell to the view's currency icons. While the first icon flies, it
 * counts the shown total up to the new amount. It also shows and hides a tooltip above the cell.
 */
using DG.Tweening;
using Rebellion;
using Rebellion.AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class AchievementCellController : MonoBehaviour
    {
        /// <summary>
        /// Achievement id written by ScrollCellIndex; ReceiveAchievement and ShowTips read it back,
        /// so they act on whatever the cell last displayed.
        /// </summary>
        public int id;

        /// <summary>
        /// Cell background sprites for the not-reached, claimable and already-claimed states,
        /// chosen at the end of ScrollCellIndex.
        /// </summary>
        public Sprite noReach;
        public Sprite reach;
        public Sprite hasGet;

        /// <summary>
        /// Static, so one subscriber hears claims from every cell; it is passed the claiming cell's
        /// GameObject.
        /// </summary>
        public static event Action<GameObject> OnAchievementReceived;

        /// <summary>
        /// Treats idx as a position in all groups' items laid end to end, in order. With groups of
        /// 3 and 2 items, idx 4 lands on the second group's item 1. If idx is past the last item,
        /// found stays false and the cell is left unchanged.
        /// </summary>
        void ScrollCellIndex(int idx)
        {
            Material _grayMaterial = new Material(Shader.Find("Custom/Grayscale"));
            AchievementGroup[] groups = AchievementManager.Instance.GetGroups(0);
            int itemIndex = 0;
            bool found = false;
            AchievementDef def = null;
            for (int i = 0; i < groups.Length; ++i)
            {
                AchievementGroup group = groups[i];
                for (int j = 0; j < group.Items.Count; ++j)
                {
                    if (itemIndex == idx)
                    {
                        def = group.Items[j];
                        found = true;
                        break;
                    }
                    itemIndex++;
                }
                // The inner break only leaves the item loop, so this flag stops the group loop
                // too.
                if (found)
                {
                    break;
                }
            }
            if (found)
            {
                var viewCell = gameObject.transform;
                viewCell.name = def.Name;
                id = def.Id;
                var icon = viewCell.Find("Image");
                var iconSprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>("achievement", def.Icon);
                // If the icon asset does not load, the cell keeps its previous sprite.
                if (iconSprite != null)
                {
                    icon.GetComponent<Image>().sprite = iconSprite;
                }

                viewCell.Find("Name").GetComponent<Text>().text = def.Desc;

                var progress = viewCell.Find("Progress");
                // Held as a float so the division below is not integer division. With 3 of 10,
                // fillAmount is 0.3 and the label reads "3/10".
                float totalCount = def.Count;
                int count = ModuleLocator.Get<PlayerData>().GetOrCreateAchievement(def.Id).Count;
                progress.GetComponent<Image>().fillAmount = count * 1.0f / totalCount;
                progress.Find("Text").GetComponent<TextMeshProUGUI>().text = count + "/" + totalCount;

                var receive_btn = viewCell.Find("Button");
                var receive_status = AchievementManager.Instance.GetStatus(def.Id);
                var btn = receive_btn.GetComponent<Button>();
                TextMeshProUGUI btnTs = receive_btn.Find("Text").GetComponent<TextMeshProUGUI>();
                var get_icon = viewCell.Find("ImageCompleted").gameObject;
                var get_icon_str = viewCell.Find("TextCompleted").gameObject;
                Image imageGet = receive_btn.Find("Image").GetComponent<Image>();
                TextMeshProUGUI aCount = receive_btn.Find("Image/Text").GetComponent<TextMeshProUGUI>();
                Image imageAward = viewCell.Find("AwardIcon").GetComponent<Image>();
                TextMeshProUGUI awardTs = viewCell.Find("AwardCount").GetComponent<TextMeshProUGUI>();
                // Award type 0 and 1 each load a different sprite from the "coin_icon" bundle for
                // both the button icon and the side icon; other types leave both sprites as they
                // were.
                if (def.AwardType == 0)
                {
                    Sprite coinSprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "jinbi");
                    imageGet.sprite = coinSprite;
                    imageAward.sprite = coinSprite;
                }
                else if (def.AwardType == 1)
                {
                    Sprite coinSprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "zuanshi");
                    imageGet.sprite = coinSprite;
                    imageAward.sprite = coinSprite;
                }
                aCount.text = def.Award.ToString();
                awardTs.text = def.Award.ToString();
                // Progress, bar and button are turned back on first, because the Complete case
                // hides them and the cell may show a different achievement next.
                progress.gameObject.SetActive(true);
                var bar = viewCell.Find("ProgressBg");
                bar.gameObject.SetActive(true);
                receive_btn.gameObject.SetActive(true);
                switch (receive_status)
                {
                    // Not yet earned: the button is disabled and greyed, and the reward is shown
                    // beside it rather than on it.
                    case AchievementState.NoReceive:
                        btn.enabled = false;
                        btnTs.gameObject.SetActive(true);
                        imageGet.gameObject.SetActive(false);
                        imageAward.gameObject.SetActive(true);
                        awardTs.gameObject.SetActive(true);
                        receive_btn.GetComponent<Image>().material = _grayMaterial;
                        get_icon_str.SetActive(false);
                        get_icon.SetActive(false);
                        GetComponent<Image>().sprite = noReach;
                        break;
                    // Earned but unclaimed: the button is enabled with its normal material, and
                    // the reward icon moves onto the button.
                    case AchievementState.HasReceive:
                        btn.enabled = true;
                        btnTs.gameObject.SetActive(false);
                        imageGet.gameObject.SetActive(true);
                        imageAward.gameObject.SetActive(false);
                        awardTs.gameObject.SetActive(false);
                        receive_btn.GetComponent<Image>().material = null;
                        get_icon_str.SetActive(false);
                        get_icon.SetActive(false);
                        GetComponent<Image>().sprite = reach;
                        break;
                    // Claimed: the button and progress are hidden, and the completed marks replace
                    // them.
                    case AchievementState.Complete:
                        btn.enabled = false;
                        receive_btn.gameObject.SetActive(false);
                        imageAward.gameObject.SetActive(false);
                        awardTs.gameObject.SetActive(false);
                        get_icon_str.SetActive(true);
                        get_icon.SetActive(true);
                        GetComponent<Image>().sprite = hasGet;
                        progress.gameObject.SetActive(false);
                        bar.gameObject.SetActive(false);

                        break;
                }
            }
        }
        public void ReceiveAchievement()
        {
            // Claims only in the claimable state; the manager calls back with the gold and diamond
            // granted.
            if (AchievementManager.Instance.GetStatus(this.id) == AchievementState.HasReceive)
            {
                AchievementManager.Instance.Subscribe(this.id, this.CallBackReceiveAchievementd);
            }
        }

        void CallBackReceiveAchievementd(int gold, int diamond)
        {
            // The icons launch before listeners hear about the claim.
            ShowAwardFlyAnimation(gold, diamond);
            if (OnAchievementReceived != null)
            {
                OnAchievementReceived(this.gameObject);
            }
        }

        void ShowAwardFlyAnimation(int gold, int diamond)
        {
            if (diamond > 0)
            {
                DiamondFlyAniamtion(transform, AchievementViewController.Instance.diamondIcon.transform, diamond);
            }
            if (gold > 0)
            {
                GoldFlyAniamtion(transform, AchievementViewController.Instance.goldIcon.transform, gold);
            }
        }

        /// <summary>
        /// Creates 6 icons on the target icon's transform and converts the cell's position into the
        /// target's local space. Each icon scatters to a random point within 150 units over 0.5s
        /// and then flies to the target. The flights start 0.1s apart, so icon 5 leaves 0.5s after
        /// icon 0.
        /// </summary>
        void DiamondFlyAniamtion(Transform startPos, Transform endPos, int count)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            for (int i = 0; i < 6; i++)
            {
                float waitTime = i * 0.1f;
                ////漫射动画
                Vector2 randomPos = UnityEngine.Random.insideUnitCircle * 150f;
                var coin = new GameObject();
                coin.layer = LayerMask.NameToLayer("UI");
                Image image = coin.AddComponent<Image>();
                image.sprite = AchievementViewController.Instance.diamondIcon.sprite;
                image.SetNativeSize();
                ////设置起始位置
                coin.transform.position = startPos.position;
                // worldPositionStays keeps the icon over the cell while it takes the target as
                // parent, so the later local positions and BezierMove's end point are relative to
                // the target.
                coin.transform.SetParent(endPos, true);
                coin.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                Vector2 coinPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(endPos as RectTransform, (Vector2)startPos.position, canvas.worldCamera, out coinPos);
                coin.transform.localPosition = coinPos;
                ////漫射终止位置
                var endPosTween = coin.transform.localPosition + (Vector3)randomPos;
                // Only the first icon drives the counter, so the total text is animated once and
                // not six times.
                bool updateNum = i == 0 ? true : false;
                coin.transform.DOLocalMove(endPosTween, 0.5f).OnComplete(() =>
                {
                    AchievementViewController.Instance.StartCoroutine(BezierMove(waitTime, Time.time, 0.3f, coin.transform.localPosition, endPos, coin.transform, UnityEngine.Random.value > 0.5f, canvas));
                    if (updateNum)
                    {
                        int countStart = count;
                        // Starts the display at the current total minus the award. The tween then
                        // adds floor(award × t) each update: with 120 diamonds and an award of 20,
                        // it shows 100, 110 at t = 0.5, then 120.
                        int _diamond = ModuleLocator.Get<PlayerData>().Diamond - countStart;
                        int showDiamond = _diamond;
                        float showStart = 0f;
                        var seq = DOTween.To(() => { return showStart; }, (x) => { showStart = x; }, 1f, 1f);
                        seq.onUpdate += () =>
                        {
                            showDiamond = _diamond + Mathf.FloorToInt(countStart * showStart);
                            AchievementViewController.Instance.diamondText.text = showDiamond.ToString();
                        };
                    }
                });
            }
        }

        /// <summary>
        /// Same scatter, flight and count-up as DiamondFlyAniamtion, using the gold icon and text
        /// instead.
        /// </summary>
        void GoldFlyAniamtion(Transform startPos, Transform endPos, int count)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            for (int i = 0; i < 6; i++)
            {
                float waitTime = i * 0.1f;
                ////漫射动画
                Vector2 randomPos = UnityEngine.Random.insideUnitCircle * 150f;
                var coin = new GameObject();
                coin.layer = LayerMask.NameToLayer("UI");
                Image image = coin.AddComponent<Image>();
                image.sprite = AchievementViewController.Instance.goldIcon.sprite;
                image.SetNativeSize();
                ////设置起始位置
                coin.transform.position = startPos.position;
                coin.transform.SetParent(endPos, true);
                coin.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                Vector2 coinPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(endPos as RectTransform, (Vector2)startPos.position, canvas.worldCamera, out coinPos);
                coin.transform.localPosition = coinPos;
                ////漫射终止位置
                var endPosTween = coin.transform.localPosition + (Vector3)randomPos;
                bool updateNum = i == 0 ? true : false;
                coin.transform.DOLocalMove(endPosTween, 0.5f).OnComplete(()=> {
                    AchievementViewController.Instance.StartCoroutine(BezierMove(waitTime, Time.time, 0.3f, coin.transform.localPosition, endPos, coin.transform, UnityEngine.Random.value > 0.5f, canvas));
                    if (updateNum)
                    {
                        int countStart = count;
                        int _gold = ModuleLocator.Get<PlayerData>().Gold - countStart;
                        int showGold = _gold;
                        float showStart = 0f;
                        var seq = DOTween.To(() => { return showStart; }, (x) => { showStart = x; }, 1f, 1f);
                        seq.onUpdate += () =>
                        {
                            showGold = _gold + Mathf.FloorToInt(countStart * showStart);
                            AchievementViewController.Instance.goldText.text = showGold.ToString();
                        };
                    }
                });
            }
        }
        /// <summary>
        /// Fraction of the start-to-target vector at which BezierMove puts the control point.
        /// </summary>
        private float duration = 0.8f;
        /// <summary>
        /// Scale of the sideways offset of the control point, relative to the start-to-target
        /// distance.
        /// </summary>
        private float rad = 0.5f;
        /// <summary>
        /// burstEndTime is the time the burst finished. The flight starts at burstEndTime +
        /// flyDelay and lasts flyDuration.
        /// </summary>
        IEnumerator BezierMove(float flyDelay, float burstEndTime, float flyDuration, Vector3 startPos, Transform endPos, Transform coin, bool isLeft, Canvas canvas)
        {
            // The coroutine runs on the view controller, and this wait staggers the icons.
            yield return new WaitForSeconds(flyDelay);
            Vector3 p0 = startPos;
            Vector3 p2 = Vector3.zero;
            Vector3 dir = p2 - p0;
            Vector3 normal = isLeft ? new Vector3(dir.y * rad, -dir.x * rad) : new Vector3(-dir.y * rad, dir.x * rad);
            // With p0 = (100,0) and isLeft, dir = (-100,0), normal = (0,50) and p1 = (20,50), so
            // the path bows to one side. isLeft is random per icon, which splits the icons between
            // the two sides.
            Vector3 p1 = p0 + dir * duration + normal;
            while (Time.time < burstEndTime + flyDelay + flyDuration)
            {
                // t runs from 0 at the start of the flight toward 1; the loop ends as soon as the
                // time is up, so the last frame can stop just short of p2.
                coin.localPosition = BezierCurvePoint(p0, p1, p2, (Time.time - burstEndTime - flyDelay) / (flyDuration));
                yield return null;
            }
            // The OnUpdate keeps the icon pinned to the target's origin while it shrinks, and the
            // icon is destroyed when the shrink completes.
            coin.transform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f).OnUpdate(() => { coin.localPosition = Vector3.zero; }).OnComplete(() =>
            {
                Destroy(coin.gameObject);
            });
        }

        ////二次贝塞尔曲线的点方程公式
        Vector3 BezierCurvePoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            // With p0 = (100,0), p1 = (20,50), p2 = (0,0) and t = 0.5, a = (60,25), b = (10,25)
            // and the point is (35,25).
            Vector3 a = (1f - t) * p0 + t * p1;     //线段 ab
            Vector3 b = (1f - t) * p1 + t * p2;     //线段 bc
            return (1f - t) * a + t * b;           //曲线 ab2
        }

        public void ShowTips()
        {
            // Shrinks the cell slightly as pressed feedback; HideTips sets it back to full size.
            gameObject.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
            float height = gameObject.GetComponent<RectTransform>().sizeDelta.y;
            float scale = gameObject.GetComponent<RectTransform>().lossyScale.y;
            var pos = gameObject.transform.position;
            // Lifts the anchor by half the cell's height converted to world units, so the tooltip
            // is placed relative to the cell's upper edge.
            pos.y += height * scale / 2;
            var def = AchievementManager.Instance.GetDef(id);
            AchievementManager.Instance.Tips.show(pos, def.Name, def.Desc);
        }

        public void HideTips()
        {
            gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            AchievementManager.Instance.Tips.hide();
        }

    }
}
