/*
 * Runs a one-shot coroutine timer that raises Started, then Ticked each frame until the
 * accumulated time reaches Duration, then Finished. StartTimer stops any previous run and resets
 * the count first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
	/// <summary>
	/// 计时器
	/// </summary>
	public class GameTimerCmp : MonoBehaviour
	{
		/// <summary>
		/// 一回合时间
		/// </summary>
		public float Duration = 1.0f;

		public float Elapsed
		{
			get
			{
				return duration;
			}
		}

		/// <summary>
		/// Accumulated time, exposed as Elapsed and reset to 0 by every StopTimer.
		/// </summary>
		private float duration = 0;

		private Coroutine coroutineCache = null;

		public event Action Started;
		public event Action Ticked;
		public event Action Finished;
		public event Action Stopped;

		public void StartTimer()
		{
			StopTimer();
			coroutineCache = StartCoroutine(LoopUpdate());
		}

		public void StopTimer()
		{
			if (coroutineCache != null)
			{
				StopCoroutine(coroutineCache);
				// coroutineCache is never cleared, so Stopped is raised on any stop after the
				// first start, even when the run has already finished.
				if (Stopped != null)
				{
					Stopped();
				}
			}
			duration = 0;
		}

		private IEnumerator LoopUpdate()
		{
			if (Started != null)
			{
				Started();
			}
			// Time is added before the check: with Duration 1 and 0.25 s frames, the sums 0.25,
			// 0.5 and 0.75 tick, and 1.0 ends the loop with Finished.
			while ((duration += Time.deltaTime) < Duration)
			{
				if (Ticked != null)
				{
					Ticked();
				}
				yield return 0;
			}
			if (Finished != null)
			{
				Finished();
			}
		}
	}
}
