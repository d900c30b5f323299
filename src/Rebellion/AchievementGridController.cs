/*
 * Fills one achievement grid cell from a flat index across the manager's groups and styles it by
 * the achievement's state. It also lets the player claim a reward, which plays a burst of flying
 * coin or diamond icons, and it shows or hides a tooltip while the cell is pressed. The id field
 * links these parts: ScrollCellIndex sets it, and every later handler looks up status or data
 * through it. Fly effects run on the view controller's coroutine runner and DOTween. Each icon
 * scatters first, then follows a quadratic Bezier curve into the target icon, shrinks and is
 * destroyed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Rebellion.AssetBundles;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using DG.Tweening;

namespace Rebellion
{
    public class AchievementGridController : MonoBehaviour
    {
        /// <summary>
        /// Achievement Id of the entry this cell currently shows. It is set by ScrollCellIndex and
        /// read by the receive and tooltip handlers, so they act on stale data until the cell has
        /// been filled.
        /// </summary>
        public int id;

        /// <summary>
        /// Static, so it is shared by every cell. It is raised with the claiming cell's GameObject
        /// once the reward callback has fired.
        /// </summary>
        public static event Action<GameObject> AchievementUnlocked;
        /// <summary>
        /// Treats the items of all groups from GetGroups(1) as one list numbered from 0. For groups
        /// of 3 and 2 items, idx 4 gives group 1, item 1. If idx is past the end, nothing is found
        /// and the cell is left unchanged.
        /// </summary>
        void ScrollCellIndex(int idx)
        {
            Material grayMaterial = new Material(Shader.Find("Custom/Grayscale"));
            AchievementGroup[] groups = AchievementManager.Instance.GetGroups(1);
            int itemIndex = 0;
            bool found = false;
            AchievementDef def = null;
            for (int i = 0; i < groups.Length; i++)
            {
                for (int j = 0; j < groups[i].Items.Count; j++)
                {
                    if (itemIndex == idx)
                    {
                        def = groups[i].Items[j];
                        found = true;
                        break;
                    }
                    itemIndex++;
                }

                // The outer break is needed because the inner break skips itemIndex++, so itemIndex
                // still equals idx. Without it, the next group's first item would match too.
                if (found)
                {
                    break;
                }
            }

            if (found)
            {
                GameObject nodeGo = gameObject;
                Transform nodeTrans = nodeGo.transform;
                nodeTrans.name = def.Name;
                id = def.Id;
                //name item icon
                Transform item_icon = nodeTrans.Find("Image");
                Sprite iconSp = AssetBundleManager.LoadAsset<Sprite>("achievement", def.Icon);
                if (iconSp)
                {
                    item_icon.GetComponent<Image>().sprite = iconSp;
                }

                nodeTrans.Find("NameText").GetComponent<Text>().text = def.Type;

                //item state
                var normal = nodeTrans.Find("ImageNormal");
                var hightLight = nodeTrans.Find("ImageHighLight");
                var complete = nodeTrans.Find("ImageComplete");

                bool grayscaleIcon = false;
                nodeTrans.Find("info");
                var state = AchievementManager.Instance.GetStatus(def.Id);
                // NoReceive greys the icon, disables its button and scaling, shows the normal
                // frame and uses brown name text. HasReceive enables the button and scaling and
                // shows the highlight frame. Complete shows the complete frame with the button
                // disabled.
                switch (state)
                {
                    case AchievementState.NoReceive:
                    {
                        item_icon.GetComponent<Image>().material = grayMaterial;
                        item_icon.GetComponent<Button>().enabled = false;
                        grayscaleIcon = true;
                        normal.gameObject.SetActive(true);
                        hightLight.gameObject.SetActive(false);
                        complete.gameObject.SetActive(false);
                        gameObject.GetComponent<ActionScale>().enabled = false;
                        nodeTrans.Find("NameText").GetComponent<Text>().color = new Color(102/255f,78/255f,74/255f);
                        break;
                    }
                    case AchievementState.HasReceive:
                    {
                        item_icon.GetComponent<Button>().enabled = true;
                        normal.gameObject.SetActive(false);
                        hightLight.gameObject.SetActive(true);
                        complete.gameObject.SetActive(false);
                        gameObject.GetComponent<ActionScale>().enabled = true;
                        nodeTrans.Find("NameText").GetComponent<Text>().color = Color.white;
                        break;
                    }
                    case AchievementState.Complete:
                    {
                        item_icon.GetComponent<Button>().enabled = false;
                        normal.gameObject.SetActive(false);
                        hightLight.gameObject.SetActive(false);
                        complete.gameObject.SetActive(true);
                        gameObject.GetComponent<ActionScale>().enabled = false;
                        nodeTrans.Find("NameText").GetComponent<Text>().color = Color.white;
                        break;
                    }
                }

                // Only NoReceive sets the flag. Every other outcome clears both materials, so grey
                // left on this cell by an earlier call does not carry over to a claimable or
                // completed entry.
                if (grayscaleIcon)
                {
                    normal.GetComponent<Image>().material = grayMaterial;
                }
                else
                {
                    normal.GetComponent<Image>().material = null;
                    item_icon.GetComponent<Image>().material = null;
                }
            }
        }

        /// <summary>
        /// Acts only while the entry is claimable. Subscribe's callback supplies the gold and
        /// diamond amounts, which drive both the effect and the unlock event.
        /// </summary>
        public void ReceiveAchievement()
        {
            var status = AchievementManager.Instance.GetStatus(id);
            if (status == AchievementState.HasReceive)
            {
                AchievementManager.Instance.Subscribe(id, (gold, diamond) =>
                {
                    ShowEff(gold, diamond);
                    AchievementUnlocked?.Invoke(this.gameObject);
                });
            }
        }

        /// <summary>
        /// Each currency with a positive amount gets its own burst, so a reward with both
        /// currencies plays two bursts at once.
        /// </summary>
        private void ShowEff(int gold, int diamond)
        {
            if(diamond > 0)
                InitEffsParticle(transform, AchievementViewController.Instance.diamondIcon.transform, diamond);
            if(gold>0)
                InitEffsParticle1(transform, AchievementViewController.Instance.goldIcon.transform, gold);
        }

        /// <summary>
        /// Spawns six diamond icons as children of the target icon. Each moves to a random point
        /// within 150 local units of the start over 0.5s, then flies into the target. The first
        /// icon to finish its scatter also starts the balance counter, so the counter runs once per
        /// burst.
        /// </summary>
        void InitEffsParticle(Transform startTrans, Transform endTrans, int itemValue)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            for (int i = 0; i < 6; i++)
            {
                Vector2 scatterOffset = Random.insideUnitCircle * 150f;
                GameObject flyIcon = new GameObject();
                flyIcon.layer = LayerMask.NameToLayer("UI");
                var icon = flyIcon.AddComponent<Image>();
                icon.sprite = AchievementViewController.Instance.diamondIcon.sprite;
                icon.SetNativeSize();
                flyIcon.transform.position = startTrans.position;
                // Keeping the world position while reparenting makes Vector3.zero in local space
                // the target icon itself, which is where FlyObjectToTarget ends the flight.
                flyIcon.transform.SetParent(endTrans, true);
                flyIcon.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(endTrans as RectTransform, startTrans.position,
                    canvas.worldCamera, out localPos);
                flyIcon.transform.localPosition = localPos;//寻找本地坐标

                Vector3 endpos = flyIcon.transform.localPosition + (Vector3) scatterOffset;
                
                // Staggers the launches by 0.1s each (0, 0.1 … 0.5s), so the icons arrive one
                // after another.
                float randomDelay = i * 0.1f;
                bool isFirst = i == 0;

                flyIcon.transform.DOLocalMove(endpos, 0.5f).OnComplete(() =>
                { 
                    AchievementViewController.Instance.StartCoroutine(FlyObjectToTarget(randomDelay, Time.time, 0.3f,
                        flyIcon.transform.localPosition, endTrans, flyIcon.transform, Random.value > 0.5f, canvas));
                    if (isFirst)
                    {
                        int reward = itemValue;
                        var userData = ModuleLocator.Get<PlayerData>();

                        // The counter starts from the stored balance minus the reward and counts
                        // up to the stored balance over one second. With Diamond 500 and reward
                        // 50, it starts at 450 and shows 475 at progress 0.5.
                        int startBalance = userData.Diamond - reward;
                        int shownBalance = startBalance;
                        float progress = 0f;

                        DOTween.To(() => progress, (val) => progress = val, 1f, 1f).onUpdate += () =>
                        {
                            shownBalance = startBalance + Mathf.FloorToInt(reward * progress);
                            AchievementViewController.Instance.diamondText.text = shownBalance.ToString();
                        };
                    }
                });
            }
        }
        
        /// <summary>
        /// Same as InitEffsParticle, but for gold: it uses the gold sprite and counts up goldText
        /// from PlayerData.Gold.
        /// </summary>
        void InitEffsParticle1(Transform startTrans, Transform endTrans, int itemValue)
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            for (int i = 0; i < 6; i++)
            {
                Vector2 scatterOffset = Random.insideUnitCircle * 150f;
                GameObject flyIcon = new GameObject();
                flyIcon.layer = LayerMask.NameToLayer("UI");
                var icon = flyIcon.AddComponent<Image>();
                icon.sprite = AchievementViewController.Instance.goldIcon.sprite;
                icon.SetNativeSize();
                flyIcon.transform.position = startTrans.position;
                flyIcon.transform.SetParent(endTrans, true);
                flyIcon.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(endTrans as RectTransform, startTrans.position,
                    canvas.worldCamera, out localPos);
                flyIcon.transform.localPosition = localPos;//寻找本地坐标

                Vector3 endpos = flyIcon.transform.localPosition + (Vector3) scatterOffset;
                
                float randomDelay = i * 0.1f;
                bool isFirst = i == 0;

                flyIcon.transform.DOLocalMove(endpos, 0.5f).OnComplete(() =>
                {
                    AchievementViewController.Instance.StartCoroutine(FlyObjectToTarget(randomDelay, Time.time, 0.3f,
                        flyIcon.transform.localPosition, endTrans, flyIcon.transform,
                        Random.value > 0.5f, canvas));
                    if (isFirst)
                    {
                        int reward = itemValue;
                        var userData = ModuleLocator.Get<PlayerData>();

                        int startBalance = userData.Gold - reward;
                        int shownBalance = startBalance;
                        float progress = 0f;

                        DOTween.To(() => progress, (val) => progress = val, 1f, 1f).onUpdate += () =>
                        {
                            shownBalance = startBalance + Mathf.FloorToInt(reward * progress);
                            AchievementViewController.Instance.goldText.text = shownBalance.ToString();
                        };
                    }
                });
            }
        }

        /// <summary>
        /// Waits for delay, then moves obj along a curve for tarTime seconds measured from curTime
        /// + delay. After that it shrinks the icon to 0.1 scale over 0.5s, holding it at the
        /// target, and destroys it.
        /// </summary>
        IEnumerator FlyObjectToTarget(float delay, float curTime, float tarTime, Vector3 startPos, Transform parent,
            Transform obj, bool left, Canvas canvas)
        {
            yield return new WaitForSeconds(delay);
            while (Time.time < curTime + delay + tarTime)
            {
                Vector3 endPos = Vector3.zero;
                Vector3 directPos = endPos - startPos;
                float distance = directPos.magnitude;
                float disCut = rotScalef;
                // The control point is pushed sideways along a perpendicular of length rotScalef ×
                // distance, and left picks the side. For startPos (100,0,0), directPos is
                // (-100,0,0). With left true, the offset is (0,50) and the control point is 100 −
                // 80 + 0 = (20,50).
                Vector3 direcpos1 = left
                    ? new Vector3(directPos.y * disCut, -directPos.x * disCut)
                    : new Vector3(-directPos.y * disCut, directPos.x * disCut);
                Vector3 controlPos = startPos + directPos * offsetScale + direcpos1;
                // t runs from 0 toward 1 inside the loop. The loop stops once the time is up, so
                // the final snap to the target happens in the shrink tween.
                obj.localPosition = BQuadratic(startPos, controlPos, endPos,
                    (Time.time - curTime - delay) / tarTime);
                yield return null;
            }

            obj.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f).OnUpdate(() =>
                {
                    obj.localPosition = Vector3.zero;
                }).OnComplete(
                    () => { Destroy(obj.gameObject); }
                );
        }

        /// <summary>
        /// Fraction of the start-to-target line at which the curve's control point sits before the
        /// sideways offset is added.
        /// </summary>
        private float offsetScale = 0.8f;
        /// <summary>
        /// Sideways offset of the control point as a fraction of the start-to-target distance.
        /// </summary>
        private float rotScalef = 0.5f;

        /// <summary>
        /// Two rounds of linear interpolation (de Casteljau). t = 0 gives p0, t = 1 gives p2, and t
        /// = 0.5 gives 0.25·p0 + 0.5·p1 + 0.25·p2.
        /// </summary>
        Vector3 BQuadratic(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            Vector3 p01 = (1 - t) * p0 + t * p1;
            Vector3 p12 = (1 - t) * p1 + t * p2;
            return (1 - t) * p01 + t * p12;
        }

        /// <summary>
        /// Presses the cell down to 0.95 scale. Only completed entries show the tooltip, and
        /// PointerUp undoes both.
        /// </summary>
        public void PointerDown()
        {
            GameObject go = gameObject;
            go.transform.localScale = new Vector3(0.95f, 0.95f, 1f);

            var status = AchievementManager.Instance.GetStatus(id);
            if (status == AchievementState.Complete)
            {
                float height = gameObject.GetComponent<RectTransform>().sizeDelta.y;
                float heightScaleValue = gameObject.GetComponent<RectTransform>().lossyScale.y;
                Vector3 posScreen = gameObject.transform.position;
                // Half the cell's scaled height moves the anchor from the pivot toward the top
                // edge. Height 200 at lossy scale 0.5 adds 50. Tips.Show then raises the tooltip
                // by half its own height as well.
                posScreen.y += height * heightScaleValue / 2;
                var config = AchievementManager.Instance.GetDef(id);
                AchievementManager.Instance.Tips.Show(posScreen, config);
            }

            Debug.Log("PointerDown");
        }

        public void PointerUp()
        {
            GameObject go = gameObject;
            go.transform.localScale = new Vector3(1f, 1f, 1f);
            AchievementManager.Instance.Tips.hide();
            Debug.Log("PointerUp");
        }
        /// <summary>
        /// Same press scale and tooltip placement as PointerDown, but with no status check, so any
        /// entry's tooltip can be shown.
        /// </summary>
        public void ShowTips()
        {
            GameObject go = gameObject;
            go.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
            float height = gameObject.GetComponent<RectTransform>().sizeDelta.y;
            float heightScaleValue = gameObject.GetComponent<RectTransform>().lossyScale.y;
            Vector3 posScreen = gameObject.transform.position;
            posScreen.y += height * heightScaleValue / 2;
            var config = AchievementManager.Instance.GetDef(id);

            AchievementManager.Instance.Tips.Show(posScreen, config);
        }

        public void HideTips()
        {
            GameObject go = gameObject;
            go.transform.localScale = new Vector3(1f, 1f, 1f);
            AchievementManager.Instance.Tips.hide();
        }
    }
}
