/*
 * Drives a Spine-animated box: PlayOpen plays the open clip once and then loops the opening clip,
 * and PlayClose plays the close clip. Opened is raised whenever the skeleton fires the event named
 * by castEvent.
 */
using Rebellion;
using Spine;
using Spine.Unity;
using System;
using UnityEngine;

namespace Rebellion
{
    public class OreChooseBoxCtrl : MonoBehaviour
    {
        public SkeletonAnimation skeletonAnimation;
        [AnimationReference] public string openAnimationName;
        [AnimationReference] public string openingAnimationName;
        [AnimationReference] public string closeAnimationName;
        [EventName] public string castEvent = "cast";

        Spine.AnimationState animationState;

        public event Action Opened;

        /// <summary>
        /// Caches the animation state that PlayOpen and PlayClose depend on, so those should only
        /// be called after Start has run.
        /// </summary>
        void Start()
        {
            skeletonAnimation.AnimationState.Event += OnSpineEvent;
            animationState = skeletonAnimation.AnimationState;
        }

        void OnSpineEvent(TrackEntry trackEntry, SpineEventArgs spineEvent)
        {
            if (spineEvent.Data.Name == castEvent)
            {
                if (Opened != null) Opened.Invoke();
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
    }
}
