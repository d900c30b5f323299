/*
 * Drives a chest through appear and open Spine animations: it stays unpickable until the animation
 * started by Appear ends, and the first pickup after that plays the opening animation and raises
 * Awarded on that animation's first event.
 */
using Spine.Unity;
using System;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(Pickable))]
    [RequireComponent(typeof(SkeletonAnimation))]
    public class AwardChest : MonoBehaviour
    {
        public event Action Awarded;
        SkeletonAnimation skeletonAnimation;
        Pickable pickable;
        /// <summary>
        /// Set on the first Open and cleared by Appear, so further pickups between those two calls
        /// do nothing.
        /// </summary>
        bool show;

        void Awake()
        {
            pickable = GetComponent<Pickable>();
            pickable.PickedUpEvent += Open;
            pickable.ActivePick(false);
            skeletonAnimation = GetComponent<SkeletonAnimation>();
        }

        public void ClearEvent()
        {
            Awarded = null;
        }

        void OnEnable()
        {
            pickable.ActivePick(false);
        }

        public void Appear()
        {
            show = false;
            var track = skeletonAnimation.state.SetAnimation(0, "animation1", false);
            // Pickup is enabled only when the appear animation's track entry ends.
            track.End += _ =>
            {
                pickable.ActivePick(true);
            };
        }

        void Open(UnitController unit)
        {
            if (show)
            {
                return;
            }
            show = true;
            pickable.ActivePick(false);
            var track = skeletonAnimation.state.SetAnimation(0, "animation3", false);
            track.Event += (entry, e) =>
            {
                if (Awarded != null)
                {
                    Awarded();
                    // Clearing the handlers makes Awarded fire once, even if the opening animation
                    // emits several events.
                    Awarded = null;
                }
            };
        }
    }
}
