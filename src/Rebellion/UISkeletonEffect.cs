/*
 * Plays the Spine animation named EffectName on track 0 of a SkeletonGraphic on the same object.
 * Start collects the skeleton's animation names and marks the effect initialized. It then plays
 * with the base effect's looping and duration values and raises StartEvent. Calls to Play before
 * that reach only the base class.
 */
using Spine.Unity;
using System;
using UnityEngine;

namespace Rebellion
{
    // 骨骼动画特效
    public class UISkeletonEffect : BaseEffect
    {
        public Action StartEvent;
        public Action EventEvent;

        [AnimationReference("", "", true, false)]
        public string EffectName;           // 特效名称
        private SkeletonGraphic fp_SkeletonGraphic;

        private string[] fd_AnimationNames;
        public string[] AnimationNames
        {
            get { return fd_AnimationNames; }
        }

        private bool fv_IsInitialized;
        public bool IsInitialized
        {
            get { return fv_IsInitialized; }
        }

        void Start()
        {
            fp_SkeletonGraphic = GetComponent<SkeletonGraphic>();

            var d = fp_SkeletonGraphic.skeletonDataAsset.GetSkeletonData().Data.Animations;
            fd_AnimationNames = new string[d.Count];
            for (int i = 0; i < d.Count; i++)
            {
                fd_AnimationNames[i] = d.Items[i].Name;
            }
            fv_IsInitialized = true;

            Play(looping, duration);
            if (StartEvent != null)
                StartEvent();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Both callbacks are dropped on disable, so callers must set them again after
            // re-enabling; Start runs once per component, so it does not raise StartEvent again.
            StartEvent = null;
            EventEvent = null;
        }

        /// <summary>
        /// The end and event callbacks are attached only when duration is zero or less, as with the
        /// default -1. The entry's End then calls Stop if AutoStop is set, and each Spine event
        /// raises EventEvent.
        /// </summary>
        public override void Play(bool isLoop, float duration = -1f)
        {
            base.Play(isLoop, duration);

            if (fv_IsInitialized)
            {
                // 播放特效
                fp_SkeletonGraphic.AnimationState.ClearTrack(0);
                var t = fp_SkeletonGraphic.AnimationState.SetAnimation(0, EffectName, isLoop);
                if (duration <= 0)
                {
                    t.End += TrackEntryEndDelegate;
                    t.Event += EventDelegate;
                }
            }
        }

        private void TrackEntryEndDelegate(Spine.TrackEntry trackEntry)
        {
            if (AutoStop)
            {
                Stop();
            }
        }

        private void EventDelegate(Spine.TrackEntry trackEntry, Spine.SpineEventArgs e)
        {
            if (EventEvent != null)
            {
                EventEvent();
            }
        }
    }
}
