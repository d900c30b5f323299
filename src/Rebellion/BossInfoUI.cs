/*
 * Shows one boss entry of the collection screen and pays out its reward. SetInfo is the entry
 * point. It fills the bound Name, Description and kill-count properties, which notify UnityWeld
 * views through PropertyChanged. It then rebuilds a Spine SkeletonGraphic under IconGO from the
 * boss prefab, places it, starts the idle loop and, for an unlocked boss whose reward is
 * unclaimed, claims the reward at once. nextAnima plays one attack clip chosen by the iconChoose
 * value that SetInfo stored, and OnAttackComplete returns the skeleton to idle. A successful claim
 * spawns six flying gold or diamond sprites that curve into the CollectionsUI counter icons and
 * are then destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace Rebellion
{
    [Binding]
    public class BossInfoUI : MonoBehaviour, INotifyPropertyChanged
    {
        public GameObject UnknownGO;
        public GameObject IconGO;
        public GameObject AwardGo;
        private string _name;
        private string _description;
        private int _playerKills;
        private int _creepKills;
        /// <summary>
        /// The item last passed to SetInfo; OnGetAward claims its reward.
        /// </summary>
        private CollectionItem<int> item;
        private Vector3 iconOriginPosition;
        /// <summary>
        /// Fraction of the start-to-end vector at which PathMove places the Bezier control point,
        /// so 0.8 puts the bend near the end of the path.
        /// </summary>
        private float controlPointRatio = 0.8f;
        /// <summary>
        /// Size of the sideways bulge in PathMove, as a fraction of the start-to-end distance,
        /// applied at right angles to that vector.
        /// </summary>
        private float curveOffsetRatio = 0.5f;
        private Spine.Unity.SkeletonGraphic skeletonAnimation;
        /// <summary>
        /// True while an attack clip is playing; nextAnima ignores calls until PlayAnima clears it.
        /// </summary>
        private bool _animaTween;
        /// <summary>
        /// Boss index from 1 to 12, set by SetInfo from the prefab path and mapped to an attack
        /// clip by nextAnima. A prefab not in SetInfo's list leaves the previous value in place.
        /// </summary>
        private int iconChoose;
        
        [Binding]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        [Binding]
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        [Binding]
        public int PlayerKills
        {
            get => _playerKills;
            set
            {
                _playerKills = value;
                OnPropertyChanged("PlayerKills");
            }
        }

        [Binding]
        public int CreepKills
        {
            get => _creepKills;
            set
            {
                _creepKills = value;
                OnPropertyChanged("CreepKills");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        
        /// <summary>
        /// Precondition: item.Data must be a CreepData. With any other type the as-cast yields
        /// null, and the next line throws a NullReferenceException.
        /// </summary>
        public void SetInfo(CollectionItem<int> item)
        {
            this.item = item;
            var data = item.Data as CreepData;
            this.Name = $"[{data.Name}]";
            // The localization key is built from the creep id and the shared description suffix.
            this.Description = LocalizationManager.Translate($"creep_{data.Id}{GameConfig.DescriptionSuffix}");

            var creepRecord = ModuleLocator.Get<CollectionManager>().GetCreepState(data.Id);
            // With no stored record the kill counts are left alone, so they keep the numbers of
            // the boss shown before.
            if (creepRecord != null)
            {
                PlayerKills = creepRecord.PlayerKills;
                CreepKills = creepRecord.CreepKills;
            }

            UnknownGO.SetActive(!item.Unlocked);
            IconGO.SetActive(item.Unlocked);
            iconOriginPosition = IconGO.transform.position;
            if (item.Unlocked)
            {
                //先移除之前的
                foreach (Transform child in IconGO.transform)
                {
                    // Destroy takes effect at the end of the frame, so the old skeleton still
                    // exists briefly beside the new one.
                    Destroy(child.gameObject);
                }

                var go = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(data.Prefab);
                
                // For these two prefabs, go is narrowed to a sub-object, so GetComponentInChildren
                // below searches only that branch.
                if (data.Prefab == "boss/SwordManBoss")
                {
                    go = go.transform.Find("Body").gameObject;
                }
                else if (data.Prefab == "boss/StoneStatueBoss")
                {
                    go = go.transform.Find("Body/Model").gameObject;
                }

                // This path names a SkeletonDataAsset, so the data is loaded straight from it
                // instead of being taken from a prefab's SkeletonAnimation.
                if (data.Prefab == "boss/BOSSKING_SkeletonData")
                {
                    var skeletonData = AssetBundles.AssetBundleManager.LoadAsset<Spine.Unity.SkeletonDataAsset>(data.Prefab);
                    skeletonAnimation = Spine.Unity.SkeletonGraphic.NewSkeletonGraphicGameObject(skeletonData, IconGO.transform);
                }
                else
                {
                    // Only the SkeletonDataAsset is taken from the prefab's SkeletonAnimation, and
                    // a new UI SkeletonGraphic is built from it under IconGO. The local shadows
                    // the field, which is set through this.
                    var skeletonAnimation = go.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
                    this.skeletonAnimation = Spine.Unity.SkeletonGraphic.NewSkeletonGraphicGameObject(skeletonAnimation.SkeletonDataAsset, IconGO.transform);
                }

                // With both anchors at zero, each anchoredPosition below is an offset from
                // IconGO's bottom-left corner. For example, (220, 145) sits 220 right and 145 up.
                var rt = skeletonAnimation.transform as RectTransform;
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.zero;

                // Sets a per-boss offset, an optional scale, and the iconChoose index read by
                // nextAnima.
                if (data.Prefab == "boss/StoneStatueBoss")
                {
                    iconChoose = 1;
                    skeletonAnimation.transform.localScale = new Vector3(0.45f, 0.45f, 0);
                    rt.anchoredPosition = new Vector3(220, 145);
                }
                else if (data.Prefab == "boss/MillipedeBoss")
                {
                    iconChoose = 2;
                    rt.anchoredPosition = new Vector3(93, 40);
                }
                else if (data.Prefab == "boss/SwordManBoss")
                {
                    iconChoose = 3;
                    rt.anchoredPosition = new Vector3(200, 90);
                }
                else if (data.Prefab == "boss/MagicianBoss")
                {
                    iconChoose = 4;
                    rt.anchoredPosition = new Vector3(210, 100);
                }
                else if (data.Prefab == "boss/BeeQueenBoss")
                {
                    iconChoose = 5;
                    rt.anchoredPosition = new Vector3(240, -20);
                }
                else if (data.Prefab == "boss/SlimeBoss")
                {
                    iconChoose = 6;
                    skeletonAnimation.transform.localScale = new Vector3(0.7f, 0.7f, 0);
                    rt.anchoredPosition = new Vector3(220, 60);
                }
                else if (data.Prefab == "boss/WolfKingBoss")
                {
                    iconChoose = 7;
                    rt.anchoredPosition = new Vector3(220, 60);
                }
                else if (data.Prefab == "boss/SpiderManBoss")
                {
                    iconChoose = 8;
                    rt.anchoredPosition = new Vector3(240, 60);
                }
                else if (data.Prefab == "boss/SpiderQueenBoss")
                {
                    iconChoose = 9;
                    rt.anchoredPosition = new Vector3(250, 90);
                }
                else if (data.Prefab == "boss/ScientistBoss")
                {
                    iconChoose = 10;
                    rt.anchoredPosition = new Vector3(230, 60);
                }
                else if (data.Prefab == "boss/ShipAndMan")
                {
                    iconChoose = 11;
                    rt.anchoredPosition = new Vector3(275, -125);
                }
                else if (data.Prefab == "boss/BOSSKING_SkeletonData")
                {
                    iconChoose = 12;
                    skeletonAnimation.transform.localScale = new Vector3(0.8f, 0.8f, 0);
                    rt.anchoredPosition = new Vector3(200, 45);
                }
            }

            // This also runs for locked bosses. PlayAnima leaves the skeleton untouched while the
            // field is still null.
            PlayAnima();
            // The award button can be pressed only while the reward is unclaimed.
            AwardGo.transform.GetComponent<Button>().interactable = !item.IsAward;
            if (!item.Unlocked)
                return;
            // An unlocked boss with an unclaimed reward claims it as soon as it is shown.
            if (!item.IsAward)
            {
                OnGetAward();
            }
        }

        /// <summary>
        /// Plays one attack clip, then returns to idle. The _animaTween flag drops calls made while
        /// an attack is running. iconChoose 10 plays nothing and returns with the flag still set,
        /// so later calls are ignored until PlayAnima runs again.
        /// </summary>
        public void nextAnima()
        {
            if (_animaTween == false)
            {
                _animaTween = true;
                string anima = "";
                if (iconChoose == 1)
                {
                    anima = "attack3";
                }
                else if (iconChoose == 2)
                {
                    anima = "attack7";
                }
                else if (iconChoose == 3)
                {
                    anima = "attack2";
                }
                else if (iconChoose == 4)
                {
                    anima = "attack4";
                }
                else if (iconChoose == 5)
                {
                    anima = "attack1";
                }
                else if (iconChoose == 6)
                {
                    anima = "attack4";
                }
                else if (iconChoose == 7)
                {
                    anima = "attack2"; 
                }
                else if (iconChoose == 8)
                {
                    anima = "attack1";
                }
                else if (iconChoose == 9)
                {
                    anima = "attack3";
                }
                else if (iconChoose == 10)
                {
                    return;
                }
                else if (iconChoose == 11)
                {
                    anima = "attack2";
                }
                else if (iconChoose == 12)
                {
                    anima = "attack5";
                }

                // OnAttackComplete removes this handler after the clip ends, so handlers do not
                // pile up across attacks.
                var attackAnimation = skeletonAnimation.Skeleton.FindAnimation(anima);
                skeletonAnimation.AnimationState.SetAnimation(0, attackAnimation, false);
                skeletonAnimation.AnimationState.Complete += OnAttackComplete;
            }
        }

        /// <summary>
        /// Restores the idle loop, which also clears _animaTween, then unsubscribes itself so it
        /// runs once per attack.
        /// </summary>
        void OnAttackComplete(Spine.TrackEntry trackEntry)
        {
            PlayAnima();
            skeletonAnimation.AnimationState.Complete -= OnAttackComplete;
        }

        /// <summary>
        /// Loops the "idle" clip on track 0. Skeletons without it get "idle-0" on track 0 and
        /// "idle-1" on track 1, started 0.5 s in so the two layers are out of phase. It always
        /// clears _animaTween, which re-enables nextAnima.
        /// </summary>
        void PlayAnima()
        {
            if (skeletonAnimation != null)
            {
                var idleAnimation = skeletonAnimation.Skeleton.FindAnimation("idle");
                if (idleAnimation != null)
                {
                    skeletonAnimation.AnimationState.SetAnimation(0, idleAnimation, true);
                }
                else
                {
                    skeletonAnimation.AnimationState.SetAnimation(0, "idle-0", true);
                    skeletonAnimation.AnimationState.SetAnimation(1, "idle-1", true).TrackTime = 0.5f;
                }
                
            }

            _animaTween = false;
        }

        /// <summary>
        /// Asks PlayerData to grant the reward for the current item. The callback receives gold and
        /// diamond amounts, marks the item claimed and starts the flying effect.
        /// </summary>
        public void OnGetAward()
        {
            Debug.Log("领取图鉴奖励:" + item.Key);

            // The item is captured in a local so the callback marks the item that was claimed,
            // even if SetInfo has replaced this.item before the callback runs.
            var awardItem = item;
            ModuleLocator.Get<PlayerData>().AwardMonster(awardItem, (gold, diamond) => {
                awardItem.IsAward = true;
                AddCollectionEffect(gold, diamond);
            });
        }

        /// <summary>
        /// Flies icons only for amounts above zero.
        /// </summary>
        private void AddCollectionEffect(int gold, int diamond)
        {


            Debug.Log("获得金币:" + gold);
            Debug.Log("获得钻石:" + diamond);

            // Each tween spawns six sprites whatever the amount; the amount only decides whether
            // the tween runs.
            if (diamond > 0)
            {
                DiamondTween(transform, CollectionsUI.Instance.diamondIcon.transform, diamond);
            }

            if (gold > 0)
            {
                GoldTween(transform, CollectionsUI.Instance.goldIcon.transform, gold);
            }
        }

        /// <summary>
        /// Spawns six diamond sprites at origin and spreads them to random points within 150 units.
        /// Each then flies along a curve into target. Sprite i waits i * 0.1 s before its curve, so
        /// starts are staggered at 0, 0.1, and so on up to 0.5 s.
        /// </summary>
        private void DiamondTween(Transform origin, Transform target, int value)
        {
            var canvas = GetComponentInParent<Canvas>();
            for (var i = 0; i < 6; ++i)
            {
                var delayTime = i * 0.1f;
                var randomOffset = UnityEngine.Random.insideUnitCircle * 150;
                // The sprite is parented to the target icon, so local position zero, the curve's
                // end point, is the icon itself. SetParent with true keeps the world position set
                // just above.
                var go = new GameObject();
                go.layer = LayerMask.NameToLayer("UI");

                var image = go.AddComponent<Image>();
                image.sprite = CollectionsUI.Instance.diamondIcon.sprite;
                image.SetNativeSize();
                go.transform.position = origin.position;
                go.transform.SetParent(target, true);
                go.transform.localScale = new Vector3(0.7f, 0.7f, 1);

                Vector2 localPos;
                // The origin's position is converted into the target's local space through the
                // canvas camera, replacing the position kept by SetParent.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(target as RectTransform,
                    origin.position, canvas.worldCamera, out localPos);
                go.transform.localPosition = localPos;

                // The burst point is a random offset of up to 150 units from the start, in the
                // target's local space.
                var targetPos = go.transform.localPosition + (Vector3) randomOffset;

                go.transform.DOLocalMove(targetPos, 0.5f)
                    .OnComplete(() =>
                    {
                        // The coroutine is hosted by CollectionsUI.Instance, so it follows that
                        // object's lifetime rather than this panel's. Time.time here marks the
                        // start that PathMove times against.
                        CollectionsUI.Instance.StartCoroutine(PathMove(delayTime, Time.time, 0.3f,
                            go.transform.localPosition, target, go.transform,
                            UnityEngine.Random.value > 0.5f, canvas));
                    });
            }
        }

        /// <summary>
        /// Same sequence as DiamondTween, using the gold sprite and the gold counter icon.
        /// </summary>
        private void GoldTween(Transform origin, Transform target, int value)
        {
            var canvas = GetComponentInParent<Canvas>();
            for (var i = 0; i < 6; ++i)
            {
                var delayTime = i * 0.1f;
                var randomOffset = UnityEngine.Random.insideUnitCircle * 150;
                var go = new GameObject();
                go.layer = LayerMask.NameToLayer("UI");

                var image = go.AddComponent<Image>();
                image.sprite = CollectionsUI.Instance.goldIcon.sprite;
                image.SetNativeSize();
                go.transform.position = origin.position;
                go.transform.SetParent(target, true);
                go.transform.localScale = new Vector3(0.7f, 0.7f, 1);

                Vector2 localPos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(target as RectTransform,
                    origin.position, canvas.worldCamera, out localPos);
                go.transform.localPosition = localPos;

                var targetPos = go.transform.localPosition + (Vector3) randomOffset;

                go.transform.DOLocalMove(targetPos, 0.5f)
                    .OnComplete(() =>
                    {
                        CollectionsUI.Instance.StartCoroutine(PathMove(delayTime, Time.time, 0.3f,
                            go.transform.localPosition, target, go.transform,
                            UnityEngine.Random.value > 0.5f, canvas));
                    });
            }
        }

        /// <summary>
        /// Waits delayTime, then moves target from startPos to its parent's local origin along a
        /// quadratic Bezier curve over timeAll seconds. After that it shrinks the sprite and
        /// destroys it. The left flag picks which side the curve bulges to.
        /// </summary>
        private IEnumerator PathMove(float delayTime, float startTime, float timeAll, Vector3 startPos,
            Transform root, Transform target, bool left,
            Canvas uIRoot)
        {
            yield return new WaitForSeconds(delayTime);

            var endPos = Vector3.zero;
            var distance = endPos - startPos;
            // The offset is the start-to-end vector turned 90 degrees and scaled by
            // curveOffsetRatio. For example, startPos (100, 0) gives distance (-100, 0). With
            // left, the offset is (0, 50), and controlPos = (100, 0) + 0.8 * (-100, 0) + (0, 50) =
            // (20, 50).
            var offset = left
                ? new Vector3(distance.y *
                              curveOffsetRatio, -distance.x * curveOffsetRatio)
                : new Vector3(-distance.y *
                              curveOffsetRatio, distance.x * curveOffsetRatio);

            var controlPos = startPos +
                             distance * controlPointRatio + offset;
            // startTime was taken before the wait, so t = (Time.time - startTime - delayTime) /
            // timeAll runs from about 0 to just under 1. The last frame may therefore stop short
            // of endPos.
            while (Time.time < startTime + delayTime + timeAll)
            {
                target.localPosition = QuadraticBezier(startPos,
                    controlPos, endPos, (Time.time - startTime - delayTime) / timeAll);
                yield return null;
            }

            // OnUpdate pins the sprite to the end point while it shrinks, closing any gap the loop
            // left. The sprite is destroyed when the scale tween completes.
            target.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f)
                .OnUpdate(() => { target.localPosition = Vector3.zero; })
                .OnComplete(() => { Destroy(target.gameObject); });
        }

        /// <summary>
        /// Uses de Casteljau's method: two linear blends, then a blend of those. t = 0 gives p0, t
        /// = 1 gives p2, and t = 0.5 gives 0.25*p0 + 0.5*p1 + 0.25*p2.
        /// </summary>
        Vector3 QuadraticBezier(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            Vector3 d01 = (1 - t) * p0 + t * p1;
            Vector3 d12 = (1 - t) * p1 + t * p2;
            return (1 - t) * d01 + t * d12;
        }
    }
}
