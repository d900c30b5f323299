/*
 * Plays a three-part Spine effect on track 0: a one-shot start animation, then the main animation
 * queued to follow it. On stop it plays an end animation, and only when that finishes does the
 * base Stop run to despawn or destroy the object. Start caches the SkeletonAnimation and runs the
 * first Play, so the component must have started before Play or Stop can reach the skeleton.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Rebellion
{
    public sealed class AdvanceSkeletonEffect : BaseEffect
    {
        [AnimationReference("", "", true, false)]
        public string StartEffectName;
        [AnimationReference("", "", true, false)]
        public string EffectName;
        [AnimationReference("", "", true, false)]
        public string EndEffectName;

        SkeletonAnimation anim;
        bool _isPlaying;
        public bool HasStarted { get { return _isPlaying; } }

        void Start()
        {
            anim = GetComponent<SkeletonAnimation>();
            _isPlaying = true;
            // SetDuration overrides the inherited duration only when it is positive; the default
            // of -1 falls back to the base value.
            float duration = SetDuration > 0 ? SetDuration : this.duration;
            Play(SetLoop || looping, duration);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // This is cleared together with the base Stopped event, so neither callback carries
            // over to the next use of a pooled instance.
            StartEvent = null;
        }

        public bool ScaleEffectByDuration;
        public System.Action StartEvent;
        public float SetDuration = -1;

        public override void Play(bool loop, float duration = -1)
        {
            base.Play(loop, duration);
            if (_isPlaying)
            {
                var e = anim.state.SetAnimation(0, StartEffectName, false);
                // A mix duration of 0 chains the main animation straight after the start animation
                // ends.
                e = anim.state.AddAnimation(0, EffectName, loop, 0);
                if (ScaleEffectByDuration && duration > 0)
                {
                    // If the main animation lasts 2 s and the requested duration is 4 s, timeScale
                    // becomes 0.5. The value applies to the whole skeleton, start animation
                    // included.
                    anim.timeScale = e.Animation.Duration / duration;
                }
                // Raised on each play, so a recycled instance calls its new owner's callback.
                if (StartEvent != null)
                {
                    StartEvent();
                }
            }
        }

        public override void Stop()
        {
            // If Start has not run yet, Stop does nothing: no end animation plays and no despawn
            // happens.
            if (anim != null)
            {
                var e = anim.state.SetAnimation(0, EndEffectName, false);
                // The object stays visible through the end animation, because the base Stop only
                // runs from its Complete callback.
                e.Complete += Hide;
            }
        }

        void Hide(TrackEntry trackEntry)
        {
            base.Stop();
        }

        public bool SetLoop;
    }
}
