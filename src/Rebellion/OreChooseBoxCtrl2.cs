/*
 * Drives a Spine-animated box with a gun stage that fires danmaku patterns on skeleton events and
 * then opens the current map's doors. Every skeleton event is counted, Opened is raised on the
 * castEvent, and from the second event on the type field decides which patterns fire. GunShow
 * starts a timed coroutine that plays the gun clips and, when done, opens the doors and shows the
 * minimap; OpenTheDoor does only that last step.
 */
using Rebellion;
using Rebellion.Danmaku;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class OreChooseBoxCtrl2 : MonoBehaviour
    {
        public SkeletonAnimation skeletonAnimation;
        public int type;
        [AnimationReference] public string openAnimationName;
        [AnimationReference] public string openingAnimationName;
        [AnimationReference] public string closeAnimationName;
        [AnimationReference] public string gunShowName;
        [AnimationReference] public string gunWaitingName;
        [AnimationReference] public string gunAttackName;
        [AnimationReference] public string gunCloseName;
        [EventName] public string castEvent = "cast";

        Spine.AnimationState animationState;

        int eventCount;

        DanmakuCmp danmaku;
        public event Action Opened;

        /// <summary>
        /// A DanmakuCmp is optional: when present it is initialised as a creep here, and without it
        /// events still raise Opened but fire no patterns.
        /// </summary>
        private void Awake()
        {
            danmaku = GetComponent<DanmakuCmp>();
            if (danmaku != null)
            {
                var type = new Unit2(0, UnitKind2.Creep, UnitKind.Creep);
                danmaku.Init(type);
            }
        }

        void Start()
        {
            skeletonAnimation.AnimationState.Event += OnSpineEvent;
            animationState = skeletonAnimation.AnimationState;
        }

        /// <summary>
        /// Resetting the count makes each enabling restart the pattern sequence from the first
        /// event.
        /// </summary>
        void OnDisable()
        {
            eventCount = 0;
        }

        void OnSpineEvent(TrackEntry trackEntry, SpineEventArgs spineEvent)
        {
            // Counts every Spine event, not only castEvent, so the first event of any kind never
            // fires danmaku.
            eventCount++;

            if (spineEvent.Data.Name == castEvent)
            {
                if (Opened != null) Opened.Invoke();
            }

            if (eventCount < 2 || danmaku == null) return;

            if (type == 0)
            {
                // Type 0 fires patterns 0, 1 and 2 together once, on the second event only.
                if (eventCount == 2)
                {
                    danmaku.Play(0);
                    danmaku.Play(1);
                    danmaku.Play(2);
                }
            }
            else
            {
                // Other types alternate: events 2, 3, 4 and 5 play patterns 0, 1, 0 and 1.
                if (eventCount % 2 == 0)
                {
                    danmaku.Play(0);
                }
                else
                {
                    danmaku.Play(1);
                }
            }
        }

        public void PlayOpen()
        {
            animationState.SetAnimation(0, openAnimationName, false);
            animationState.AddAnimation(0, openingAnimationName, true, 0);
        }

        public void PlayClose()
        {
            animationState.SetAnimation(0, closeAnimationName, false);
        }

        public void GunShow()
        {
            animationState.SetAnimation(0, gunShowName, false);
            StartCoroutine(GunAttack());
        }

        /// <summary>
        /// Type 0 waits 2.2 s, loops the attack clip for 9 s, plays the close clip and opens the
        /// doors 3 s later. Other types play the attack five times in a row, queue the close clip
        /// and open the doors 5.7 s after the start.
        /// </summary>
        public IEnumerator GunAttack()
        {
            yield return new WaitForSeconds(1.7f);
            if (type == 0)
            {
                yield return new WaitForSeconds(0.5f);

                animationState.SetAnimation(0, gunAttackName, true);
                yield return new WaitForSeconds(9f);

                animationState.SetAnimation(0, gunCloseName, false);
                yield return new WaitForSeconds(3f);

                MapSystem.Instance2.OpenCurrentMapDoors().AndThen(delegate
                {
                    GameController.Instance.MiniMapShown = true;
                });
            }
            else
            {
                animationState.SetAnimation(0, gunAttackName, false);
                for (int i = 0; i < 4; i++)
                {
                    yield return new WaitForSeconds(0.5f);
                    // AddAnimation with delay 0 queues this attack right after the current entry
                    // ends, so the 0.5 s waits only pace when entries are queued.
                    animationState.AddAnimation(0, gunAttackName, false, 0);
                }

                animationState.AddAnimation(0, gunCloseName, false, 0);
                yield return new WaitForSeconds(2f);

                MapSystem.Instance2.OpenCurrentMapDoors().AndThen(delegate
                {
                    GameController.Instance.MiniMapShown = true;
                });
            }
        }

        public void OpenTheDoor()
        {
            MapSystem.Instance2.OpenCurrentMapDoors().AndThen(delegate
            {
                GameController.Instance.MiniMapShown = true;
            });
        }
    }
}
