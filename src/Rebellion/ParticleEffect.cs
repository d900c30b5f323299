/*
 * Wraps a ParticleSystem as a BaseEffect that can be scaled to a radius and can fade out instead
 * of vanishing at once. Play restarts the system with the chosen duration and loop setting and
 * cancels any pending fade. Stop halts emission and, when SmoothHide is set, polls every 0.1 s
 * until no particles remain before calling the base stop.
 */
using System.Collections;
using UnityEngine;


namespace Rebellion
{
	public class ParticleEffect : BaseEffect, IFireEmitter
	{
		public float DefaultRadius = 1f;
		public bool SetLoop;
		public bool SmoothHide;
		public bool shouldChangeDuration = true;
		
		const float SmoothHideDuration = 0.3f;
		protected ParticleSystem Particles;
		float mTime;
		float mCurRadius;

		Coroutine mDieCr;

		private delegate bool StopCondition();

		protected virtual void Awake()
		{
			Particles = GetComponent<ParticleSystem>();
			if (SetLoop)
			{
				looping = SetLoop;
			}

			mCurRadius = DefaultRadius;
		}

		/// <summary>
		/// Scales uniformly by radius over DefaultRadius, e.g. radius 3 with DefaultRadius 1.5
		/// gives scale 2; an unchanged radius skips the transform write but still returns the
		/// ratio.
		/// </summary>
		public float SetRadius(float radius)
		{
			if (radius == mCurRadius)
			{
				return mCurRadius / DefaultRadius;
			}
			mCurRadius = radius;
			float scaleRatio = mCurRadius / DefaultRadius;
			transform.localScale = new Vector3(scaleRatio, scaleRatio, scaleRatio);

			return scaleRatio;
		}
		
		public override void Play(bool loop, float duration=-1)
		{
			if (playCoroutine != null)
			{
				StopCoroutine(playCoroutine);
			}
			
			var main = Particles.main;
			// A non-looping play with no duration uses the system's own configured duration.
			if(duration < 0 && !loop)
				duration = main.duration;
			
			base.Play(loop, duration);

			isPlaying = true;
			// Stopped first because Unity does not allow changing main.duration while the system
			// is playing.
			Particles.Stop();
			
			if(duration > 0 && shouldChangeDuration)
			{
				if (!Mathf.Approximately(main.duration, duration) )
					main.duration = duration;
			}

			main.loop = looping;
			mTime = 0;
			var emission =   Particles.emission;
			emission.enabled = true;
			Particles.Play();
			
			// Cancels a fade left over from an earlier Stop so it cannot end this new play.
			if (mDieCr != null)
			{
				StopCoroutine(mDieCr);
				mDieCr = null;
			}
		}

		public override void Stop()
		{
			// While a fade is in progress, further Stop calls do nothing.
			if (mDieCr != null) return;
			
			if(!Particles)
			{
				base.Stop();
				return;
			}

			var emission =   Particles.emission;
			emission.enabled =false;
			Particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			
			
			if (SmoothHide)
			{
				mDieCr = StartCoroutine(SmoothHideRoutine(0.1f, () =>
				{
					if (!Particles.IsAlive(true) && !Particles.isEmitting)
					{
						base.Stop();
						mDieCr = null;
						return true;
					}
					return false;
				}));
			}
			else
			{
				base.Stop();
			}
		}

		/// <summary>
		/// Checks the condition at once and then every delay seconds; the condition itself calls
		/// base.Stop and clears mDieCr when done.
		/// </summary>
		private IEnumerator SmoothHideRoutine(float delay, StopCondition Condition)
		{
			while (!Condition())
			{
				yield return new WaitForSeconds(delay);
			}
		}


	}
}
