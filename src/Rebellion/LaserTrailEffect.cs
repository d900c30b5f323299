/*
 * Draws a lightning line from where this object was when enabled to where it is now, using a
 * recycled LightningBoltScript fetched by the Laser asset name. OnEnable fetches or reuses the
 * bolt and seeds its key points at the current position, and Update moves the second point each
 * frame. OnDisable hands the bolt to a fade coroutine running on the bolt itself, which then
 * stops, clears and despawns it.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.LightningBolt;
using Rebellion.AssetBundles;
using UnityEngine;


namespace Rebellion
{
	public class LaserTrailEffect : MonoBehaviour
	{
		[ParameterHint]
		public string Laser;
		private LightningBoltScript mParticle;
		private Vector3 mEffectPos;
		public float DelayTimeClearAfterDie = 1f;

		void Awake()
		{
		}
	
		void OnEnable()
		{
			if(!mParticle) {
				var go = AssetBundleManager.GetRecycledGameObject(Laser, true);
				mParticle = go.GetComponent<LightningBoltScript>();
				mParticle.enabled = true;
			}

			var line = mParticle.GetComponent<LineRenderer>();
			line.startColor = Color.white;
			line.endColor = Color.white;
			
			mEffectPos = transform.position;
			mParticle.transform.position = mEffectPos;
			// Two equal points are added: index 0 stays at the start position and index 1 is the
			// one Update moves.
			mParticle.KeyPoints.Add(mEffectPos);
			mParticle.KeyPoints.Add(mEffectPos);
		}

		void Update()
		{
			Vector3 tPos = transform.position;
			mParticle.KeyPoints[1] = tPos;
		}

		void OnDisable()
		{
			if(mParticle) {
				var tEffect = mParticle;
				mParticle = null;
				
				// Time for the bolt to play its rows after the loop start plus its trail, e.g.
				// Duration 0.1, Rows 8, LoopStartRow 3, TrailTime 0.2 gives 0.1*4+0.2 = 0.6.
				float tDelayTimeForStop = tEffect.Duration * (tEffect.Rows - tEffect.LoopStartRow - 1) + tEffect.TrailTime;
				
				float tDelayTimeClearAfterDie ;
				if (DelayTimeClearAfterDie < tDelayTimeForStop)
				{
					tDelayTimeClearAfterDie = tDelayTimeForStop;
				}
				else
				{
					// The wait is rounded down to whole loops, at least one, plus the stop time:
					// with 0.8 per loop and DelayTimeClearAfterDie 2, floor(2/0.8)=2 loops give
					// 1.6+0.6 = 2.2.
					float tTimePerLoop = tEffect.Rows * tEffect.Duration;
					int tLoopCount =  Mathf.FloorToInt(DelayTimeClearAfterDie / tTimePerLoop);
					tLoopCount = Mathf.Max(1, tLoopCount );
					tDelayTimeClearAfterDie = tLoopCount * tTimePerLoop + tDelayTimeForStop;
				}
				
				var line = tEffect.GetComponent<LineRenderer>();
				// The coroutine runs on the bolt, so its life is tied to the bolt's object rather
				// than this one.
				tEffect.StartCoroutine(
					FadeRoutine(tDelayTimeClearAfterDie
						,tAlpha =>
					{
						// Alpha falls from 1 toward 0 as the remaining fade time shrinks.
						var tColor = new Color(1,1,1, tAlpha /tDelayTimeClearAfterDie);
						line.startColor = tColor;
						line.endColor = tColor;
					}
						,() => {
							tEffect.Stop();
		
							tEffect.KeyPoints.Clear();
							TrashMan.despawn(tEffect.gameObject);
						}
					));
				
			}
		}

		
		/// <summary>
		/// Calls OnUpdate once per frame with the time left, counting down from Duration, then
		/// waits another Duration before OnComplete, so the whole routine takes about twice
		/// Duration.
		/// </summary>
		IEnumerator FadeRoutine(float Duration, System.Action<float> OnUpdate, System.Action OnComplete)
		{
			float tFadeTime = Duration;
			while (tFadeTime > 0)
			{
				yield return 0;
				tFadeTime -= Time.deltaTime;
				OnUpdate(tFadeTime);
			}
			yield return new WaitForSeconds(Duration);
			OnComplete();
		}
	}
}
