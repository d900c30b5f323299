/*
 * Plays a vending machine's Spine animations on track 0 and forwards its named "cast" animation
 * event to the Cast C# event. Start begins a looping idle clip, and PlayOpen plays the opening
 * clip once before looping the close clip.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using Rebellion;

namespace Rebellion
{
    public class VendingMachineCtrl : MonoBehaviour
    {
        public SkeletonAnimation skeletonAnimation;

        [AnimationReference]
        public string openAnimationName;

        [AnimationReference]
        public string openingAnimationName;

        [AnimationReference]
        public string closeAnimationName;


        [EventName]
        public string castEvent = "cast";

        public event System.Action Cast;

        private Spine.AnimationState _state;


        
        private void Start()
        {
            // Subscribes before the first animation is set. _state assigned here is needed by
            // PlayOpen, so PlayOpen must not run before Start.
            skeletonAnimation.AnimationState.Event += HandleEvent;

            _state = this.skeletonAnimation.AnimationState;
            _state.SetAnimation(0, openAnimationName, true);
        }

        private void HandleEvent(Spine.TrackEntry trackEntry, Spine.SpineEventArgs e)
        {
            // Only events whose name equals castEvent are forwarded, and only when Cast has
            // subscribers.
            if (e.Data.Name == castEvent && Cast != null)
            {
                Cast.Invoke();
            }
        }

        public void PlayOpen()
        {
            // Plays openingAnimationName once, then queues closeAnimationName to loop immediately
            // after it on the same track.
            _state.SetAnimation(0, openingAnimationName, false);
            _state.AddAnimation(0, closeAnimationName, true, 0f);
        }

        public void PlayClose()
        {
            
        }
    }
}
