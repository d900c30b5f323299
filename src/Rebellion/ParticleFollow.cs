/*
 * Keeps a recycled ParticleSystem, fetched by the Particle asset name, at this object's position
 * while enabled. OnEnable fetches or reuses it, optionally reparents it beside this object and
 * starts emission. OnDisable stops emission and despawns it after its start lifetime so live
 * particles can finish.
 */
using Rebellion;
using UnityEngine;
using Rebellion.AssetBundles;

namespace Rebellion
{
	public sealed class ParticleFollow : MonoBehaviour
	{
		[ParameterHint]
		public string Particle;
		public bool OwnerAsParent;
		private ParticleSystem mParticle;
		void Awake()
		{
		}
	
		void Update()
		{
			Vector3 tPos = transform.position;
			mParticle.transform.position = tPos;
		}

		void OnEnable()
		{
			if(!mParticle) {
				var go = AssetBundleManager.GetRecycledGameObject(Particle, true);
				go.SetActive(true);
				mParticle = go.GetComponent<ParticleSystem>();
			}
			if (OwnerAsParent)
			{
				// Reparented with local values kept; the next line then places it at this object's
				// world position.
				mParticle.transform.SetParent(transform.parent,false);
			}
			mParticle.transform.position = transform.position;

			var tEmission =   mParticle.emission;
			tEmission.enabled = true;
			
			mParticle.Play();
			
		}

		void OnDisable()
		{
			if(mParticle) {
				var tEmission =   mParticle.emission;
				tEmission.enabled = false;
				var tPosParticle = mParticle;
				// Waits the constant start lifetime before despawning.
				TrashMan.despawnAfterDelay(tPosParticle.gameObject, tPosParticle.main.startLifetime.constant);
				mParticle = null;
			}
		}

	}
}
