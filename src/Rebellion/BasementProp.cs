/*
 * Makes a basement object react to the hero and plays its notification animations. Awake wires a
 * child TriggerEventDetector to handlers that ignore everything but hero units and raise Entered,
 * Exited or, when AutoTrigger is set, AutoTriggered. Colliders reported as entered are remembered
 * so that OnDisable can raise Exited for each one. ShowNotification picks a Spine animation
 * sequence by prop type and by whether PlayerData still tracks this prop, clearing the tracked
 * flag so the intro plays once. Awake also caches the title, notification and arrow objects that
 * the Show methods toggle, and skips any that are missing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Serialization;
using DG.Tweening.Core;
using Spine;
using Spine.Unity;
using UnityEngine.EventSystems;

namespace Rebellion
{
    public class BasementProp : MonoBehaviour, IPickUpTarget
    {
        public event Action<BasementProp, UnitController> Entered;
        public event Action<BasementProp, UnitController> Exited;

        /// <summary>
        /// Read only in Awake, so it must be set before then, for example in the inspector;
        /// changing it later neither adds nor removes the stay handler.
        /// </summary>
        public bool AutoTrigger = false;
        public event Action<BasementProp, UnitController> AutoTriggered;
        public event Action<BasementProp, UnitController> PickedUp;
        public PropType Prop;

        /// <summary>
        /// Colliders whose entry was reported to Entered subscribers; OnDisable replays an exit for
        /// each of them.
        /// </summary>
        private List<Collider2D> enteredColliders = new List<Collider2D>();

        private GameObject titleObject;
        private Transform notificationTransform;
        private SkeletonAnimation notificationAnimation;
        private GameObject gameArrow;

        private void Awake()
        {
            TriggerEventDetector triggerEventDetector = GetComponentInChildren<TriggerEventDetector>();
            if (triggerEventDetector != null)
            {
                triggerEventDetector.TriggerEntered += OnTriggerEntered;
                triggerEventDetector.TriggerExited += OnTriggerExited;///除非有强制要求，非强制需求不要用onExit;
                if (AutoTrigger)
                {
                    triggerEventDetector.TriggerStayed += OnAutoTrigger;
                }
            }

            // The Canvas child holds the title, which starts visible only on the GameEntry prop.
            Transform titleTransform = transform.Find("Canvas");
            if (titleTransform)
            {
                titleObject = titleTransform.gameObject;
                if (Prop != PropType.GameEntry)
                {
                    titleObject.SetActive(false);
                }
            }

            // Notification and its spine child are optional: ShowNotification does nothing without
            // the first, and without the second a show call only activates the notification
            // object.
            notificationTransform = transform.Find("Notification");
            if (notificationTransform != null)
            {
                Transform SkeletonAnimationTransform = notificationTransform.Find("spine");
                if (SkeletonAnimationTransform != null)
                {
                    notificationAnimation = SkeletonAnimationTransform.GetComponent<SkeletonAnimation>();
                }
            }
            Transform arrowTransform = transform.Find("Canvas/Image/Image");
            if (arrowTransform != null)
            {
                gameArrow = arrowTransform.gameObject;
            }

        }

        public void ShowTitle(bool show)
        {
            if (titleObject)
            {
                titleObject.SetActive(show);
            }
        }
        public void ShowGameArrow(bool show)
        {
            if (gameArrow != null)
            {
                gameArrow.SetActive(show);
            }
        }
        /// <summary>
        /// With show false the notification is hidden; with show true it is activated and an
        /// animation is chosen. isActive picks the final looping clip: animation3 when true,
        /// animation4 when false.
        /// </summary>
        public void ShowNotification(bool isActive, bool show)
        {
            if (notificationTransform != null)
            {
                if (show)
                {
                    // Read before the entry is removed below, so this call still plays the
                    // one-time intro and later calls take the untracked branch.
                    bool isTracked = ModuleLocator.Get<PlayerData>().IsTrackedEntity(Prop);
                    notificationTransform.gameObject.SetActive(true);
                    if (notificationAnimation != null)
                    {
                        if (isTracked)
                        {
                            // Cleared only when the spine animation exists, so a prop without it
                            // keeps its tracked flag.
                            ModuleLocator.Get<PlayerData>().RemoveTrackedEntity(Prop);

                            if (Prop == PropType.DailyChallenge)
                            {
                                // The notification and portal are hidden here and shown again only
                                // in the right watchdog's Complete callback.
                                notificationTransform.gameObject.SetActive(false);
                                // This prop must have dailychallengeprotal, LeftWatchDog and
                                // RightWatchDog children, because the results of Find are used
                                // without null checks.
                                Transform portalTransform = transform.Find("dailychallengeprotal");
                                portalTransform.gameObject.SetActive(false);
                                SkeletonAnimation leftWatchDog = transform.Find("LeftWatchDog").GetComponent<SkeletonAnimation>();
                                SkeletonAnimation rightWatchDog = transform.Find("RightWatchDog").GetComponent<SkeletonAnimation>();
                                // Only the right watchdog's clip drives the sequence, and the left
                                // one plays idle2 with no callback. After the right one finishes,
                                // animation and then animation2 each run once before the chosen
                                // looping clip.
                                leftWatchDog.state.SetAnimation(0, "idle2", false);
                                rightWatchDog.state.SetAnimation(0, "idle2", false).Complete+=(TrackEntry entry)=>
                                {
                                    portalTransform.gameObject.SetActive(true);
                                    notificationTransform.gameObject.SetActive(true);
                                    notificationAnimation.state.SetAnimation(0, "animation", false).Complete += (TrackEntry firstEntry) =>
                                    {
                                        notificationAnimation.state.SetAnimation(0, "animation2", false).Complete += (TrackEntry secondEntry) =>
                                        {
                                            if (isActive)
                                            {
                                                notificationAnimation.state.SetAnimation(0, "animation3", true);
                                            }
                                            else
                                            {
                                                notificationAnimation.state.SetAnimation(0, "animation4", true);
                                            }
                                        };
                                    };
                                };
                            }
                            else if (Prop == PropType.GameEntry || Prop == PropType.SwitchGameMode)
                            {
                                // The GameEntry prop's title is hidden even when this prop is
                                // SwitchGameMode. It comes back, and the notification is hidden,
                                // in the Complete callback.
                                BasementController.Instance.PropShowTitle(PropType.GameEntry, false);
                                // Reactivates the spine object, which the untracked branch below
                                // may have hidden on an earlier call.
                                notificationAnimation.gameObject.SetActive(true);
                                notificationAnimation.state.SetAnimation(0, "animation", false).Complete += (TrackEntry entry) =>
                                {
                                    notificationTransform.gameObject.SetActive(false);
                                    BasementController.Instance.PropShowTitle(PropType.GameEntry, true);
                                };
                            }
                            else
                            {
                                // Other props play animation, then animation2, each once, and then
                                // loop animation3 or animation4 according to isActive.
                                notificationAnimation.state.SetAnimation(0, "animation", false).Complete += (TrackEntry entry) =>
                                {
                                    notificationAnimation.state.SetAnimation(0, "animation2", false).Complete += (TrackEntry secondEntry) =>
                                    {
                                        if (isActive)
                                        {
                                            notificationAnimation.state.SetAnimation(0, "animation3", true);
                                        }
                                        else
                                        {
                                            notificationAnimation.state.SetAnimation(0, "animation4", true);
                                        }
                                    };
                                };
                            }
                        }
                        else
                        {
                            // An already-seen DailyChallenge skips the intro: the portal is shown,
                            // the watchdogs loop idle3 and the notification goes straight to its
                            // looping clip.
                            if (Prop == PropType.DailyChallenge)
                            {
                                transform.Find("dailychallengeprotal").gameObject.SetActive(true);
                                SkeletonAnimation leftWatchDog = transform.Find("LeftWatchDog").GetComponent<SkeletonAnimation>();
                                SkeletonAnimation rightWatchDog = transform.Find("RightWatchDog").GetComponent<SkeletonAnimation>();
                                leftWatchDog.state.SetAnimation(0, "idle3", true);
                                rightWatchDog.state.SetAnimation(0, "idle3", true);
                                if (isActive)
                                {
                                    notificationAnimation.state.SetAnimation(0, "animation3", true);
                                }
                                else
                                {
                                    notificationAnimation.state.SetAnimation(0, "animation4", true);
                                }

                            }
                            else if (Prop == PropType.GameEntry || Prop == PropType.SwitchGameMode)
                            {
                                // For these props only the spine object is hidden, and the
                                // notification transform itself stays active from above.
                                notificationAnimation.gameObject.SetActive(false);
                            }
                            else
                            {
                                if (isActive)
                                {
                                    notificationAnimation.state.SetAnimation(0, "animation3", true);
                                }
                                else
                                {
                                    notificationAnimation.state.SetAnimation(0, "animation4", true);
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Hiding also resets a DailyChallenge prop to its resting state, with the
                    // portal off and both watchdogs looping idle1.
                    notificationTransform.gameObject.SetActive(false);
                    if (Prop == PropType.DailyChallenge)
                    {
                        transform.Find("dailychallengeprotal").gameObject.SetActive(false);
                        SkeletonAnimation leftWatchDog = transform.Find("LeftWatchDog").GetComponent<SkeletonAnimation>();
                        SkeletonAnimation rightWatchDog = transform.Find("RightWatchDog").GetComponent<SkeletonAnimation>();
                        leftWatchDog.state.SetAnimation(0, "idle1", true);
                        rightWatchDog.state.SetAnimation(0, "idle1", true);
                    }
                }
            }
        }
        protected virtual void OnTriggerEntered(TriggerEventDetector detector, Collider2D obj)
        {
            // Only objects tagged as units that have a UnitController whose category is Hero are
            // passed on.
            if (obj.CompareTag(Tags.UnitTag))
            {
                var unitController = obj.GetComponent<UnitController>();
                if (unitController)
                {
                    if (unitController.Data.Category != UnitKind2.Hero)
                    {
                        return;
                    }
                    // The collider is recorded only when Entered has subscribers, so exits are
                    // replayed on disable only for entries someone was told about; the same
                    // collider entering twice is stored twice.
                    if (Entered != null)
                    {
                        Entered(this, unitController);
                        enteredColliders.Add(obj);
                    }
                }
            }
        }

        protected virtual void OnTriggerExited(TriggerEventDetector detector, Collider2D obj)
        {
            // obj may be null or destroyed when replayed from OnDisable, and in that case nothing
            // is raised.
            if (obj != null && obj.CompareTag(Tags.UnitTag))
            {
                var unitController = obj.GetComponent<UnitController>();
                if (unitController)
                {
                    if (unitController.Data.Category != UnitKind2.Hero)
                    {
                        return;
                    }
                    // Removal also requires Exited subscribers, so without them the collider stays
                    // in the list; each exit removes one occurrence.
                    if (Exited != null)
                    {
                        Exited(this, unitController);
                        enteredColliders.Remove(obj);
                    }
                }
            }
        }
        /// <summary>
        /// Hooked to TriggerStayed only when AutoTrigger was set at Awake, so it raises
        /// AutoTriggered on every stay event while a hero remains inside.
        /// </summary>
        protected void OnAutoTrigger(TriggerEventDetector detector, Collider2D obj)
        {
            if (obj.CompareTag(Tags.UnitTag))
            {
                var unitController = obj.GetComponent<UnitController>();
                if (unitController)
                {
                    if (unitController.Data.Category != UnitKind2.Hero)
                    {
                        return;
                    }
                    if (AutoTriggered != null)
                    {
                        AutoTriggered(this, unitController);
                    }
                }
            }
        }
        /// <summary>
        /// Called through IPickUpTarget; it forwards the unit to PickedUp subscribers, if there are
        /// any.
        /// </summary>
        public void OnPickUp(UnitController unitController)
        {
            if (PickedUp != null)
            {
                PickedUp(this, unitController);
            }
        }

        private void OnDisable()
        {
            // Walks backwards because OnTriggerExited can remove entries from the list during the
            // loop; a null detector is passed since no detector reported these exits.
            for (int i = enteredColliders.Count - 1; i > -1; i--)
            {
                var outof = enteredColliders[i];
                OnTriggerExited(null, outof);
            }
        }


        public void EnableOutLine(bool enable)
        {
        }
    }
}
