/*
 * Plays one named Spine animation, EffectName, on track 0 as a BaseEffect, with optional uniform
 * scaling to a radius. Start collects the skeleton's animation names and marks it initialized;
 * Play before that defers the start with a zero-second wait. Play can stretch playback speed to
 * fit a duration, and without one stops itself at track end if AutoStop is set. StartEvent fires
 * on each start and is cleared on disable.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine.Serialization;

namespace Rebellion
{
	using System.Collections.Generic;
	using UnityEngine;

	public class SkeletonEffect : BaseEffect, IFireEmitter
	{
		#region EventHandle
		public bool ScaleEffectByDuration;
		public System.Action StartEvent;
		#endregion

		#region DropDownItem
		[AnimationReference("", "", true, false)]
		public string EffectName;
		#endregion

		private SkeletonAnimation skeletonAni;
		private string[] mAnimationNames;
		private bool mAnimationLoaded;

		public string[] AnimationNames
		{
			get { return mAnimationNames; }
		}

		public bool IsInitialized
		{
			get { return mAnimationLoaded; }
		}

		public float SetDuration = -1;
		
		public float DefaultRadius = 1f;
		public bool SetLoop;
		private float mCurRadius;


		void Awake()
		{
			skeletonAni = GetComponent<SkeletonAnimation>();
		}


		/// <summary>
		/// Runs after Awake, so skeletonAni is set; until it finishes, IsInitialized is false and
		/// Play defers.
		/// </summary>
		void Start()
		{
			var animations = skeletonAni.skeletonDataAsset.GetSkeletonData().Data.Animations;
			mAnimationNames = new string[animations.Count];
			for (int i = 0; i < animations.Count; i++)
			{
				mAnimationNames[i] = animations.Items[i].Name;
			}

			mAnimationLoaded = true;
		}

		protected override void OnEnable()
		{
			if (SetLoop)
			{
				looping = SetLoop;
			}

			base.OnEnable();
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			StartEvent = null;
		}
		public override void Play(bool loop, float duration=-1)
		{
			base.Play(loop, duration);
			
			var act = new System.Action(() =>
			{
				var t = skeletonAni.state.SetAnimation(0, this.EffectName, loop);
				if (ScaleEffectByDuration && duration > 0)
					this.skeletonAni.timeScale = t.Animation.Duration / duration;

				// Only a play without a positive duration hooks the track end to OnAnimationEnd.
				if(duration <= 0)
					t.End += this.OnAnimationEnd;

				if (StartEvent != null)
					StartEvent();
			});
			if (mAnimationLoaded)
			{
				act();
			}
			else
			{
				// A zero-second wait resumes on a later frame.
				StartCoroutine(this.DelayedPlayRoutine(0, act));
			}
		}


		IEnumerator DelayedPlayRoutine(float Delay, System.Action Callback)
		{
			yield return new WaitForSeconds(Delay);

			Callback();
		}


	
		private void OnAnimationEnd(TrackEntry trackEntry)
		{
			if(AutoStop)
				Stop();
		}

		public override void Stop()
		{
			if (this.skeletonAni != null)
			{
				// Clears all tracks so the animation stops before base cleanup.
				this.skeletonAni.state.ClearTracks();
			}
			base.Stop();
		}

		public float SetRadius(float radius)
		{
			// mCurRadius starts at 0, so a first call with radius 0 returns 0 without touching the
			// scale.
			if (radius == mCurRadius)
			{
				return mCurRadius / DefaultRadius;
			}

			mCurRadius = radius;
			float scaleRatio = mCurRadius / DefaultRadius;
			transform.localScale = new Vector3(scaleRatio, scaleRatio, scaleRatio);

			return scaleRatio;
		}
	}
}
