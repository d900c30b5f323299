/*
 * Shows one creep entry of a collection. SetInfo takes a collection item and pushes its name,
 * description and kill tallies into bound properties, which raise PropertyChanged for the
 * UnityWeld view. It then either shows a placeholder or builds a Spine skeleton graphic from the
 * creep's prefab. An unlocked entry whose reward is not yet taken claims it at once through
 * PlayerData, and the reward callback flies gold and diamond icons toward the icons held by
 * CollectionsUI.Instance. Each flying icon first tweens out to a random nearby point, then follows
 * a quadratic Bézier arc into its target and shrinks before it is destroyed.
 */
using DG.Tweening;
using Newtonsoft.Json.Linq;
using Rebellion.AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    [UnityWeld.Binding.Binding]
    public class CreepInfoUI : MonoBehaviour,INotifyPropertyChanged
    {

        /// <summary>
        /// Shown instead of IconGO while the creep is locked.
        /// </summary>
        public GameObject UnknownGO;
        /// <summary>
        /// Parent of the generated skeleton graphic; its children are destroyed on every SetInfo
        /// for an unlocked creep.
        /// </summary>
        public GameObject IconGO;
        /// <summary>
        /// Must carry a Button, which is interactable only while the reward is unclaimed.
        /// </summary>
        public GameObject AwardGo;
        private string _name;
        private string _describe;
        private int _enemyKill;
        private int _enemyDie;
        /// <summary>
        /// The item last passed to SetInfo; OnGetAward reads its Key and hands it to
        /// PlayerData.AwardMonster.
        /// </summary>
        private CollectionItem<int> _creepRank;
        /// <summary>
        /// Created under IconGO by SetInfo, so nextAnima and idleAnima need an unlocked SetInfo to
        /// have run first.
        /// </summary>
        private Spine.Unity.SkeletonGraphic _animation;
        /// <summary>
        /// True while the attack clip plays; idleAnima clears it.
        /// </summary>
        private bool nextAnimaing = false;
        [UnityWeld.Binding.Binding]
        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.RaisePropertyChangedEvent("Name");
            }
        }


        [UnityWeld.Binding.Binding]
        public string Description
        {
            get { return this._describe; }
            set
            {
                this._describe = value;

                this.RaisePropertyChangedEvent("Description");
            }
        }
        [UnityWeld.Binding.Binding]
        public int PlayerKills
        {
            get { return this._enemyKill; }
            set
            {
                this._enemyKill = value;

                this.RaisePropertyChangedEvent("PlayerKills");
            }
        }
        [UnityWeld.Binding.Binding]
        public int CreepKills
        {
            get { return this._enemyDie; }
            set
            {
                this._enemyDie = value;

                this.RaisePropertyChangedEvent("CreepKills");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// The name string must match the bound property exactly for the view to refresh it.
        /// </summary>
        private void RaisePropertyChangedEvent(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }



        public void SetInfo(CollectionItem<int> creepItem)
        {
            _creepRank = creepItem;
            // creepItem.Data must be a CreepData; otherwise the as-cast yields null and reading
            // creep.Name on the next line throws.
            var creep = creepItem.Data as CreepData;
            // A creep named Slime, for example, is shown as [Slime].
            Name = string.Format("[{0}]", creep.Name);
            Description = string.Format("{0}", creep.Describe);
            var tallyMgr = ModuleLocator.Get<CollectionManager>();
            var count = tallyMgr.GetCreepState(creep.Id);
            // Kill tallies are written only when CollectionManager returns a state for this creep
            // id.
            if (count != null) {
                PlayerKills = count.PlayerKills;
                CreepKills = count.CreepKills;
            }

            UnknownGO.SetActive(!creepItem.Unlocked);
            IconGO.SetActive(creepItem.Unlocked);
            if (creepItem.Unlocked)
            {
                // Old skeleton graphics are destroyed first so repeated SetInfo calls do not stack
                // icons; Unity carries out Destroy at the end of the frame.
                foreach (Transform item in IconGO.transform)
                {
                    Destroy(item.gameObject);
                }
                // Only the SkeletonDataAsset of the prefab's SkeletonAnimation is used; the prefab
                // itself is not instantiated.
                var skel = AssetBundleManager.LoadAsset<GameObject>(creep.Prefab).GetComponentInChildren<Spine.Unity.SkeletonAnimation>();

                _animation = Spine.Unity.SkeletonGraphic.NewSkeletonGraphicGameObject(skel.skeletonDataAsset, this.IconGO.transform);
                this.idleAnima();
            }
            AwardGo.transform.GetComponent<UnityEngine.UI.Button>().interactable = !creepItem.IsAward; ;
            // SetInfo never claims a reward for a locked creep, because it returns here.
            if (!creepItem.Unlocked)
            {
                return;
            }
            // An unlocked, unclaimed entry claims its reward as soon as it is shown.
            if (!creepItem.IsAward)
            {
                OnGetAward();
            }
        }


        /// <summary>
        /// Ignored while an attack is already playing, so repeated calls neither restart the clip
        /// nor add a second Complete handler.
        /// </summary>
        public void nextAnima()
        {
            if (!nextAnimaing) {
                nextAnimaing = true;
                var anim = _animation.Skeleton.FindAnimation("attack");

                _animation.AnimationState.SetAnimation(0,anim, false);

                _animation.AnimationState.Complete += AnimationState_Complete;
            }
         }
        /// <summary>
        /// Runs on the first completion after the attack starts, switches back to idle, then
        /// detaches itself so the looping idle clips do not trigger it again.
        /// </summary>
        private void AnimationState_Complete(Spine.TrackEntry trackEntry)
        {
            idleAnima();
            _animation.AnimationState.Complete -= AnimationState_Complete;
        }

        /// <summary>
        /// Prefers one looping idle clip on track 0; a skeleton without one plays idle-0 on track 0
        /// with idle-1 layered on track 1.
        /// </summary>
        void idleAnima()
        {
 
            var anim = _animation.Skeleton.FindAnimation("idle");
            if (anim != null)
            {
                _animation.AnimationState.SetAnimation(0, anim, true);
            }
            else { 

                _animation.AnimationState.SetAnimation(0, "idle-0", true);
                var track = _animation.AnimationState.SetAnimation(1, "idle-1", true);

                track.MixTime = 0.5f;
            }
            // Clearing the flag here lets the next nextAnima call through.
            nextAnimaing = false;
        }

        public void OnGetAward()
        {
            Debug.Log("领取图鉴奖励:" + _creepRank.Key);
            // Captured locally so the callback marks the item that was claimed, even if SetInfo
            // switches to another creep before AwardMonster answers.
            var awardItem = _creepRank;
            ModuleLocator.Get<PlayerData>().AwardMonster(awardItem, (gold, hua) => {
                awardItem.IsAward = true;
                Debug.Log("获得金币:" + gold);
                Debug.Log("获得钻石:" + hua);
                {//播放动画

                    Award(gold, hua);

                }

            
            });
        }

        /// <summary>
        /// Each currency animates only when its amount is above zero, flying from this cell toward
        /// its own icon.
        /// </summary>
        void Award(int GADGOLD, int DIAMONDS)
        {

            if (DIAMONDS > 0)
                AnimiteToPanelDIAMONDS(this.transform, CollectionsUI.Instance.diamondIcon.transform, DIAMONDS);
            if (GADGOLD > 0)
                AnimiteToPanelGOLD(this.transform, CollectionsUI.Instance.goldIcon.transform, GADGOLD);

        }

        /// <summary>
        /// Spawns six icons whatever the amount is.
        /// </summary>
        void AnimiteToPanelDIAMONDS(Transform points, Transform mTransform, int DIAMONDS)
        {
            var canvas = GetComponentInParent<Canvas>();
            for (int i = 0; i < 6; i++)
            {
                // A random offset inside a 150-unit circle, the point each icon first bursts out
                // to.
                Vector2 circel = UnityEngine.Random.insideUnitCircle * 150f;
                var icon = new GameObject();
                icon.layer = LayerMask.NameToLayer("UI");

                var img = icon.AddComponent<Image>();
                img.sprite = CollectionsUI.Instance.diamondIcon.sprite;
                img.SetNativeSize();
                icon.transform.position = points.position;

                // Reparented under the target icon, so every later local position, including the
                // final zero, is relative to that icon.
                icon.transform.SetParent(mTransform, true);
                icon.transform.localScale = new Vector3(0.7f, 0.7f, 1);
                Vector2 pos;
                // The world position of points is read as a screen point and mapped into the
                // target's local space through the canvas camera, replacing the position set
                // above.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(mTransform as RectTransform, points.position,
                    canvas.worldCamera, out pos);
                icon.transform.localPosition = pos;
                var toPos = icon.transform.localPosition + (Vector3)circel;

                // Staggers the arcs by 0, 0.1, 0.2, 0.3, 0.4 and 0.5 s for i from 0 to 5.
                var delay = i * 0.1f;
                icon.transform.DOLocalMove(toPos, 0.5f)
                    .OnComplete(() =>
                    {
                        // Started on CollectionsUI.Instance, so the flight belongs to that
                        // behaviour rather than to this cell.
                        CollectionsUI.Instance.StartCoroutine(AnimiteItem(delay, Time.time, 0.3f, icon.transform.localPosition, mTransform, icon.transform, UnityEngine.Random.value > 0.5f, canvas));
                    });
                    
            }

        }
        /// <summary>
        /// Follows the same sequence as AnimiteToPanelDIAMONDS, using the gold sprite and the gold
        /// icon as target.
        /// </summary>
        void AnimiteToPanelGOLD(Transform points, Transform mTransform, int GOLD)
        {
            var canvas = GetComponentInParent<Canvas>();
            for (int i = 0; i < 6; i++)
            {
                Vector2 circel = UnityEngine.Random.insideUnitCircle * 150f;
                var icon = new GameObject();
                icon.layer = LayerMask.NameToLayer("UI");

                var img = icon.AddComponent<Image>();
                img.sprite = CollectionsUI.Instance.goldIcon.sprite;
                img.SetNativeSize();
                icon.transform.position = points.position;

                icon.transform.SetParent(mTransform, true);
                icon.transform.localScale = new Vector3(0.7f, 0.7f, 1);
                Vector2 pos;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(mTransform as RectTransform, points.position,
                    canvas.worldCamera, out pos);
                icon.transform.localPosition = pos;
                var toPos = icon.transform.localPosition + (Vector3)circel;

                var delay = i * 0.1f;
                icon.transform.DOLocalMove(toPos, 0.5f)
                    .OnComplete(() =>
                    {
                        CollectionsUI.Instance.StartCoroutine(AnimiteItem(delay, Time.time, 0.3f, icon.transform.localPosition, mTransform, icon.transform, UnityEngine.Random.value > 0.5f, canvas));
                    });

            }

        }

        /// <summary>
        /// distanceFactor puts the arc's control point 80% of the way along the path;
        /// arcHeightFactor pushes it sideways by half the path length.
        /// </summary>
        float distanceFactor = 0.8f;
        float arcHeightFactor = 0.5f;
        /// <summary>
        /// offsetTime is Time.time when the coroutine starts, so once the delay has passed t runs
        /// from about 0 to 1 over duration.
        /// </summary>
        IEnumerator AnimiteItem(float delay, float offsetTime, float duration, Vector3 startPoints, Transform points, Transform childTransform, bool isLeftArc, Canvas canvas)
        {
            yield return new WaitForSeconds(delay);
            //positions
            Vector3 startPos = startPoints;
            Vector3 endPos = Vector3.zero;
            Vector3 diff = endPos - startPos;
            // Perpendicular to diff, one direction for left arcs and the other for right arcs.
            // Example: start (100,0,0) gives diff (-100,0,0); a left arc gives center (0,50,0), so
            // centerPos is (100,0,0)+(-80,0,0)+(0,50,0) = (20,50,0).
            var center = isLeftArc ? new Vector3(diff.y * arcHeightFactor, (-diff.x) * arcHeightFactor) : new Vector3((-diff.y) * arcHeightFactor, (diff.x) * arcHeightFactor);
            Vector3 centerPos = startPos + diff * distanceFactor + center;
            // The loop ends before t reaches 1, so the last frame can stop just short of endPos;
            // the scale tween below pins the icon to zero.
            while (offsetTime + delay + duration > Time.time)
            {
                childTransform.localPosition = QuadraticCurve(startPoints, centerPos, endPos, (Time.time - offsetTime - delay) / duration);
                yield return null;
            }

            // Shrinks to 0.1 over 0.5 s while held at the target's origin, then destroys the icon.
            childTransform.DOScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f)
              .OnUpdate(delegate ()
              {
                  childTransform.localPosition = Vector3.zero;
              }).OnComplete(delegate ()
              {
                  Destroy(childTransform.gameObject);
              });
        }

        /// <summary>
        /// Nested linear interpolation: t=0 gives sp, t=1 gives ep, and t=0.5 gives 0.25·sp +
        /// 0.5·cp + 0.25·ep.
        /// </summary>
        Vector3 QuadraticCurve(Vector3 sp, Vector3 cp, Vector3 ep, float t)
        {
            Vector3 startToControl = (1 - t) * sp + t * cp;
            Vector3 controlToEnd = (1 - t) * cp + t * ep;
            return (1 - t) * startToControl + t * controlToEnd;
        }
    }
}
