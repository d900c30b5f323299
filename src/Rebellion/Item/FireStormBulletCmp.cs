/*
 * Keeps an aim marker in front of the owner and fires bullets from it. Init finds the owner's
 * AimTargetCmp, OnEnable takes a recycled marker object for AimEffect and OnDisable returns it.
 * Update moves the marker each frame to the current target or along the shot direction. Fire
 * spawns the bullet at the marker and uses one ammo.
 */
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion.Item
{
	public class FireStormBulletCmp : FireBulletCmp
	{
		[ParameterHint]
		public string AimEffect;

		/// <summary>
		/// Distance from the aim origin to the marker when nothing is targeted.
		/// </summary>
		const float AimRange = 4.0f;
		AimTargetCmp _aimTarget;
		Transform _aimPoint;

		public override void Init(WeaponItem weapon, Unit2 owner)
		{
			base.Init(weapon, owner);
			_aimTarget = owner.GetSceneComponent<AimTargetCmp>();
		}

		void Update()
		{
			// ポインター描く
			if (_aimTarget.CurrentTarget == null)
			{
				_aimPoint.position = _aimTarget.transform.position + (Vector3)CalcShootDirection() * AimRange;
			}
			else
			{
				// 狙ってる対象
				var pos = _aimTarget.CurrentTarget.GetController().transform.position;
				_aimPoint.position = pos;
			}

			// 角度
			var v = _aimPoint.position - _aimTarget.transform.position;
			// Marker angle in degrees about Z, pointing away from the aim origin: for shot
			// direction (0,1), v is (0,4) and the angle is 90.
			var angle = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
			_aimPoint.rotation = Quaternion.Euler(0, 0, angle);
		}

		public override void Fire()
		{
			var dir = CalcShootDirection();
			var critical = HasCrit ? Crit.IsCritical(true) : false;
			SpawnBullet(_aimPoint.position, dir, critical);

			if (HasAmmoMeter)
			{
				// No ammo is used while the owner has the NoCostAmmo status.
				if (!OwnerUnit.GetController().Data.HasStatus(UnitState2.NoCostAmmo))
				{
					AmmoMeter.Consume(1);
				}
			}
		}

		void OnEnable()
		{
			if (!_aimPoint) _aimPoint = AssetBundleManager.GetRecycledGameObject(AimEffect, true).transform;
		}

		void OnDisable()
		{
			if (_aimPoint)
			{
				TrashMan.despawn(_aimPoint.gameObject);
				// Nulling the reference makes the next OnEnable fetch a new marker.
				_aimPoint = null;
			}
		}
	}
}
