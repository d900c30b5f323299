/*
 * Plays the sound, camera shake and visual effects for each way a bullet can hit: an object, a
 * unit, a split, a pierce or a bounce. Awake caches the sibling ShakeCameraCmp and BulletCmp, and
 * every method reads those fields. Each effect is fetched by name through
 * AssetBundleManager.GetRecycledGameObject, placed at the given position with the bullet's
 * rotation, marked Recycled, AutoStop and DestroyOnComplete, then played. HitObject and HitUnit
 * still shake and show ExplosionEffect without a BulletCmp; the other three methods then do
 * nothing.
 */
using UnityEngine;
using Rebellion.Abilities;
using Rebellion.AssetBundles;
using Utils;

namespace Rebellion
{
	public class BulletExplosionCmp : UnitComponent
	{
		/// <summary>
		/// Effect shown at the impact point by HitObject and HitUnit; a null or empty name turns it
		/// off.
		/// </summary>
		[ParameterHint]
        public string ExplosionEffect = "weapon/BulletHitCreepEffect";
		
		/// <summary>
		/// Effect names for Split, PierceUnit and Bounce; each is skipped when empty, and unlike
		/// ExplosionEffect none has a default.
		/// </summary>
		[ParameterHint]
        public string SplitEffect;
		
		[ParameterHint]
        public string PierceEffect;
		
		[ParameterHint]
        public string BounceEffect;
		
		
		/// <summary>
		/// Only HitObject and HitUnit ever shake, and only when this is true and a ShakeCameraCmp
		/// was found in Awake.
		/// </summary>
		public bool EnableShakeCamera = true;
		/// <summary>
		/// Extra effect for critical hits, shared by HitUnit, Split, PierceUnit and Bounce.
		/// </summary>
		public string _effectName = "weapon/BulletCritEffect";
		public string hitCreepEffectName = "weapon/BulletHitCreepEffect";
		private ShakeCameraCmp _ShakeCamera;
		private bool _isValidCamera;
		private BulletCmp _Bullet;

		protected override void Awake()
		{
			base.Awake();
			_ShakeCamera = GetComponent<ShakeCameraCmp>();
			_isValidCamera = _ShakeCamera != null;
			_Bullet = GetComponent<BulletCmp>();
		}
        public void HitObject(Vector3 position)
        {
	        // The sound is keyed by BulletId and played at the bullet's own transform, not at the
	        // hit position passed in.
	        if (_Bullet)
	        {
		        Singleton<SoundManager>.Instance.PlayProjectile(_Bullet.BulletId, transform.position);
	        }
	        
			if(EnableShakeCamera && _isValidCamera)
			{
				_ShakeCamera.Shake();
			}

			if(!string.IsNullOrEmpty(ExplosionEffect))
			{
				var effectPrefab = AssetBundleManager.GetRecycledGameObject(ExplosionEffect, true);
				// The fetched object must carry a BaseEffect, since the component is used without
				// a null check.
				var effect = effectPrefab.GetComponent<BaseEffect>();
				effectPrefab.transform.position = position;
				effectPrefab.transform.rotation = this.transform.rotation;
				effect.Recycled = true;
				effect.AutoStop = true;
				effect.DestroyOnComplete = true;
				effect.Play(false);
			}
		}
		
        /// <summary>
        /// Order of output: creep sound and hit effect, then shake, then ExplosionEffect, then the
        /// critical effect. When a BulletCmp is present, unit must be non-null because its Kind is
        /// read directly.
        /// </summary>
        public void HitUnit(Vector3 position, Unit2 unit, bool critical = false)
        {
	        if (_Bullet)
	        {
		        // Only creeps get the hit sound and extra hit effect; the creep's Rank selects the
		        // config data passed to PlayHit with the bullet's data.
		        if (unit.Kind == UnitKind2.Creep)
		        {
			        var creepData = ConfigManager.Instance.GetCreepData(unit.Rank);
			        Singleton<SoundManager>.Instance.PlayHit(_Bullet.Data, creepData, transform.position);

			        var effectPrefab = AssetBundleManager.GetRecycledGameObject(hitCreepEffectName, true);
			        var effect = effectPrefab.GetComponent<BaseEffect>();
			        var modelCmp = unit.GetSceneComponent<ModelCmp>();
			        var spawnPos = position;
			        // Centres the creep effect on the model, falling back to the given position
			        // when the unit has no ModelCmp.
			        if (modelCmp != null)
			        {
				        spawnPos = modelCmp.Center;
			        }
			        effectPrefab.transform.position = spawnPos;
			        effectPrefab.transform.rotation = this.transform.rotation;
			        effect.Recycled = true;
			        effect.AutoStop = true;
			        effect.DestroyOnComplete = true;
			        effect.Play(false);
		        }
		        
	        }
	        
			if(EnableShakeCamera && _isValidCamera)
			{
				_ShakeCamera.Shake();
			}

			if(!string.IsNullOrEmpty(ExplosionEffect))
			{
				var effectPrefab = AssetBundleManager.GetRecycledGameObject(ExplosionEffect, true);
				var effect = effectPrefab.GetComponent<BaseEffect>();
				effectPrefab.transform.position = position;
				effectPrefab.transform.rotation = this.transform.rotation;
				effect.Recycled = true;
				effect.AutoStop = true;
				effect.DestroyOnComplete = true;
				effect.Play(false);
			}

			// Needs both the bullet's Critical flag and the caller's argument: a Critical bullet
			// called with critical false shows nothing extra.
			if(_Bullet && _Bullet.BulletFlags.HasFlag(BulletFlags.Critical))
			{
				if (!critical) return;
				var effectPrefab = AssetBundleManager.GetRecycledGameObject(_effectName, true);
				var effect = effectPrefab.GetComponent<BaseEffect>();
				effectPrefab.transform.position = position;
				effectPrefab.transform.rotation = this.transform.rotation;
				effect.Recycled = true;
				effect.AutoStop = true;
				effect.DestroyOnComplete = true;
				effect.Play(false);
			}
		}
        /// <summary>
        /// Split, PierceUnit and Bounce share one shape: projectile sound, then their own effect if
        /// named, then the critical effect under the same two-part test as HitUnit.
        /// </summary>
        public void Split(Vector3 position, bool critical = false)
        {
	        if (_Bullet)
	        {
		        Singleton<SoundManager>.Instance.PlayProjectileSplit(_Bullet.BulletId, transform.position);
	        
				if(!string.IsNullOrEmpty(SplitEffect))
				{
					var effectPrefab = AssetBundleManager.GetRecycledGameObject(SplitEffect, true);
					var effect = effectPrefab.GetComponent<BaseEffect>();
					effectPrefab.transform.position = position;
					effectPrefab.transform.rotation = this.transform.rotation;
					effect.Recycled = true;
					effect.AutoStop = true;
					effect.DestroyOnComplete = true;
					effect.Play(false);
				}

				if(_Bullet.BulletFlags.HasFlag(BulletFlags.Critical))
				{
					if (!critical) return;
					var effectPrefab = AssetBundleManager.GetRecycledGameObject(_effectName, true);
					var effect = effectPrefab.GetComponent<BaseEffect>();
					effectPrefab.transform.position = position;
					effectPrefab.transform.rotation = this.transform.rotation;
					effect.Recycled = true;
					effect.AutoStop = true;
					effect.DestroyOnComplete = true;
					effect.Play(false);
				}
	        }
        }
        public void PierceUnit(Vector3 position, bool critical = false)
        {
	        if (_Bullet)
	        {
		        Singleton<SoundManager>.Instance.PlayProjectilePierce(_Bullet.BulletId, transform.position);
	        
				if(!string.IsNullOrEmpty(PierceEffect))
				{
					var effectPrefab = AssetBundleManager.GetRecycledGameObject(PierceEffect, true);
					var effect = effectPrefab.GetComponent<BaseEffect>();
					effectPrefab.transform.position = position;
					effectPrefab.transform.rotation = this.transform.rotation;
					effect.Recycled = true;
					effect.AutoStop = true;
					effect.DestroyOnComplete = true;
					effect.Play(false);
				}

				if(_Bullet.BulletFlags.HasFlag(BulletFlags.Critical))
				{
					if (!critical) return;
					var effectPrefab = AssetBundleManager.GetRecycledGameObject(_effectName, true);
					var effect = effectPrefab.GetComponent<BaseEffect>();
					effectPrefab.transform.position = position;
					effectPrefab.transform.rotation = this.transform.rotation;
					effect.Recycled = true;
					effect.AutoStop = true;
					effect.DestroyOnComplete = true;
					effect.Play(false);
				}
	        }
        }
        
        /// <summary>
        /// BulletObjectCollisionCmp calls this after a successful reflect with critical left at
        /// false, so its critical effect never shows on that path.
        /// </summary>
        public void Bounce(Vector3 position, bool critical = false)
        {
	        if (_Bullet)
	        {
		        Singleton<SoundManager>.Instance.PlayProjectileBounce(_Bullet.BulletId, transform.position);
	        
				if(!string.IsNullOrEmpty(BounceEffect))
				{
					var effectPrefab = AssetBundleManager.GetRecycledGameObject(BounceEffect, true);
					var effect = effectPrefab.GetComponent<BaseEffect>();
					effectPrefab.transform.position = position;
					effectPrefab.transform.rotation = this.transform.rotation;
					effect.Recycled = true;
					effect.AutoStop = true;
					effect.DestroyOnComplete = true;
					effect.Play(false);
				}

				if(_Bullet.BulletFlags.HasFlag(BulletFlags.Critical))
				{
					if (!critical) return;
					var effectPrefab = AssetBundleManager.GetRecycledGameObject(_effectName, true);
					var effect = effectPrefab.GetComponent<BaseEffect>();
					effectPrefab.transform.position = position;
					effectPrefab.transform.rotation = this.transform.rotation;
					effect.Recycled = true;
					effect.AutoStop = true;
					effect.DestroyOnComplete = true;
					effect.Play(false);
				}
	        }
        }
	}
}
