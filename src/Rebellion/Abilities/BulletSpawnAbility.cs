/*
 * Reflects bullets: for each resolved unit target that is a bullet, it spawns a replacement bullet
 * at the same spot, owned by the caster and on the caster's team, and sends it back. It then makes
 * the hit bullet explode and die. Any value the configuration leaves open comes from the hit
 * bullet's BulletCmp, its controller's owner or its move behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
	public class BulletSpawnAbility : AbilityAction2
	{
		/// <summary>
		/// A value of -1 in any of these three fields takes that value from the hit bullet instead:
		/// its Rank for the id, its damage, or its current speed.
		/// </summary>
		int bulletId = -1;
		int damage = -1;
		float speed = -1;

		public BulletSpawnAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name,keyValue, ability)
		{
			owner.TryGetInt(keyValue["BulletId"], ref bulletId); 
			owner.TryGetInt(keyValue["Damage"], ref damage); 
			owner.TryGetFloat(keyValue["Speed"], ref speed); 
		}

		public override void Execute(Unit2 target = null)
		{
			List<AbilityTarget> ability = ListPool<AbilityTarget>.Get ();
			TargetResolver.ResolveTargets (ability, targetData, owner, context, target);
			Unit2 caster = context.GetCasterUnit ();
			for (int i = 0; i < ability.Count; i++) 
			{
				if (ability [i].Kind == AbilityTarget.TargetKind.Unit) 
				{
					Unit2 GamwObject = ability [i].TargetUnit;
					if (GamwObject != null && GamwObject.Kind == UnitKind2.Bullet) 
					{
						int bulletID;
						if (bulletId == -1)
						{
							bulletID = GamwObject.Rank;
						}
						else 
						{
							bulletID = bulletId;
						}

						BulletCmp bulletCmp = GamwObject.GetSceneComponent<BulletCmp>();
						Vector3 bulletPosition = bulletCmp.transform.position;

						BulletData newBulletData = ConfigManager.Instance.GetBulletData(bulletID);
						UnitController u = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(newBulletData.Prefab, newBulletData.Id, caster.Team, bulletPosition);
						u.GetComponent<DeathComponent>().DestoryOnDeath = true;
						BulletCmp bullet = u.GetComponent<BulletCmp>();

						// The owner of the hit bullet decides which path the new bullet takes.
						Unit2 originalMaster = bulletCmp.GetComponent<UnitController>().Owner;

						u.Owner = caster;

						bullet.Damage = damage == -1 ? bulletCmp.Damage : damage;

						// With a known owner, the new bullet is launched along the offset from the
						// hit bullet to that owner's model center, and the speed setting plays no
						// part. Without an owner it flies opposite the hit bullet's direction at
						// the chosen speed.
						if (originalMaster != null)
						{
							Vector3 direction2 = originalMaster.GetSceneComponent<ModelCmp>().Center - (Vector3)bulletPosition;
							bullet.StartMoveBullet(direction2);
						}
						else 
						{
							Vector3 direction2 = -bulletCmp.MoveBehaviour.GetDirect();
							float bulletSpeed = speed == -1 ? bulletCmp.MoveBehaviour.GetSpeed() : speed;
							bullet.StartMoveBullet(direction2 * bulletSpeed);
						}

						Singleton<SoundManager>.Instance.PlayThrottled (53009, bulletPosition, false);

						bullet.AdjustShadowPosition(bulletCmp.ShadowHeight);
						// The explosion takes the hit bullet's position before Die is called on
						// it.
						bulletCmp.GetComponent<BulletExplosionCmp>().HitObject(bulletCmp.transform.position);
						bulletCmp.GetComponent<DeathComponent>().Die(null, null, true);

					}
				}
			}
			ListPool<AbilityTarget>.Release (ability);
		}
	}
}
