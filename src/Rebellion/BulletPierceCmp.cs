/*
 * Shakes the camera and spawns pierce and critical effects through TrashMan's recycle bins when a
 * bullet passes through a target. The bin for each prefab is looked up once, created and
 * registered if missing, then cached. The critical prefab is loaded by name through
 * AssetBundleManager on first use.
 */
using UnityEngine;
using Rebellion.AssetBundles;
using Rebellion.Abilities;

namespace Rebellion
{
	public class BulletPierceCmp : UnitComponent
	{
		public GameObject PierceEffectPrefab;
        public bool EnableShakeCamera = true;
        public string _effectName = "weapon/BulletCritEffect";
		private ShakeCameraCmp _ShakeCamera;
		private bool _isValidCamera;
		private BulletCmp _Bullet;
		private TrashManRecycleBin _spawnPool;
		private TrashManRecycleBin _critSpawnPool;
		private GameObject _critEffectPrefab;
		protected override void Awake()
		{
			base.Awake();
			_ShakeCamera = GetComponent<ShakeCameraCmp>();
			_isValidCamera = _ShakeCamera != null;
			_Bullet = GetComponent<BulletCmp>();
		}
		
		public void Pierce(Vector3 position, bool critical = false)
		{
			if(EnableShakeCamera && _isValidCamera)
			{
				_ShakeCamera.Shake();
			}

			if (PierceEffectPrefab != null)
			{
				// After the first call the cached bin skips the lookup; a bin found by name is
				// reused instead of creating a second one for that prefab.
				if (_spawnPool == null)
				{
					_spawnPool = TrashMan.recycleBinForGameObjectName(PierceEffectPrefab.name);
					if (_spawnPool == null)
					{
						_spawnPool = new TrashManRecycleBin(PierceEffectPrefab, PierceEffectPrefab.name);
						TrashMan.manageRecycleBin(_spawnPool);
					}
				}

				// Spawned with identity rotation, then turned to match the bullet.
				var spawnInstance = TrashMan.spawn(PierceEffectPrefab, position, Quaternion.identity);
				var effect = spawnInstance.GetComponent<BaseEffect>();
				spawnInstance.transform.rotation = this.transform.rotation;
				effect.Recycled = true;
				effect.AutoStop = true;
				effect.DestroyOnComplete = true;
				effect.Play(false);
			}

			if(critical && _Bullet && _Bullet.BulletFlags.HasFlag(BulletFlags.Critical))
			{
				// A failed load leaves this null, so loading is retried on the next critical
				// pierce.
				if (_critEffectPrefab == null)
				{
					_critEffectPrefab = AssetBundleManager.LoadAsset<GameObject>(_effectName);
				}

				if (_critEffectPrefab != null)
				{
					if (_critSpawnPool == null)
					{
						_critSpawnPool = TrashMan.recycleBinForGameObjectName(_critEffectPrefab.name);
						if (_critSpawnPool == null)
						{
							_critSpawnPool = new TrashManRecycleBin(_critEffectPrefab, _critEffectPrefab.name);
							TrashMan.manageRecycleBin(_critSpawnPool);
						}
					}

					var spawnInstance = TrashMan.spawn(_critEffectPrefab, position, Quaternion.identity);
					var effect = spawnInstance.GetComponent<BaseEffect>();
					spawnInstance.transform.rotation = this.transform.rotation;
					effect.Recycled = true;
					effect.AutoStop = true;
					effect.DestroyOnComplete = true;
					effect.Play(false);
				}
			}
		}
	}
}
