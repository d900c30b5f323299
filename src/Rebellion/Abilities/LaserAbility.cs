/*
 * Shows a timed laser from the caster's first weapon. The constructor loads the prefab by name and
 * registers a TrashMan recycle bin for it if none exists yet, so Execute can spawn from the pool.
 * Each Execute that resolves at least one target spawns one laser, places it at the weapon's fire
 * point along its aim, and despawns it when the laser path finishes or when the caster dies.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
	using Rebellion.AssetBundles;
	using Rebellion.Item;
	
	public sealed class LaserAbility : AbilityAction2
	{
		/// <summary>
		/// 子彈模型的名稱
		/// </summary>
		string prefabName;
		
		/// <summary>
		/// 子彈存在時間
		/// </summary>
		float duration;

		/// <summary>
		/// 是否跟隨目標
		/// </summary>
		bool follow;

		public LaserAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name, keyValue, ability)
		{
			prefabName = keyValue["Prefab"].Value;
			owner.TryGetFloat(keyValue["Duration"], ref duration); 
			owner.TryGetBool(keyValue["Follow"], ref follow);

            GameObject gameObject = AssetBundleManager.LoadAsset<GameObject> (prefabName);
            if (TrashMan.recycleBinForGameObjectName(prefabName) == null)
            {
                TrashMan.manageRecycleBin(new TrashManRecycleBin(gameObject, prefabName));
            }
		}

		public override void Execute(Unit2 target = null)
		{
			List<AbilityTarget> targets = ListPool<AbilityTarget>.Get ();
			TargetResolver.ResolveTargets (targets, targetData, owner, context, target);
			if (targets.Count >= 1)
			{
				GameObject gameObject = TrashMan.spawn(prefabName , default(Vector3) , default(Quaternion));
				LaserIndicator laserIndicator = gameObject.GetComponent<LaserIndicator>();

				Unit2 gameObjectEntity = context.GetCasterUnit();
				WeaponItem weapon = gameObjectEntity.GetSceneComponent<WeaponCmp>().GetWeapon(0);
				FireCmp fireCmp = Singleton<InstanceIdRegistry>.Instance.GetItem<WeaponController>(weapon.InstanceId).GetComponent<FireCmp>();

				if (follow)
				{
					// Parenting to the fire point makes the laser move with the weapon; otherwise
					// it stays where it was placed.
					gameObject.transform.parent = fireCmp.Firepoint;
				}

				gameObject.transform.position = fireCmp.Firepoint.position;
				Vector2 direct = fireCmp.AimDirection;
				// The rotation is the aim angle about Z: an aim of (0, 1) gives Atan2(1, 0), which
				// is 90 degrees.
				laserIndicator.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direct.y, direct.x) * Mathf.Rad2Deg);

				laserIndicator.ShowLaserPath(40, duration)
				.Then(() =>
				{
					TrashMan.despawn(gameObject);
				});

                DeathComponent dieCmp = gameObjectEntity.GetSceneComponent<DeathComponent>();
                if (dieCmp)
                {
                    // Each call adds its own handler for the laser it spawned.
                    dieCmp.Died += (deadUnit) =>
                    {
                        TrashMan.despawn(gameObject);
                    };
                }

			}
			ListPool<AbilityTarget>.Release (targets);
        }
	}
}
