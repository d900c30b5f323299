/*
 * Turns trigger contacts of the sword's colliders into hits. Contacts come either from
 * TriggerEventDetector events on child objects or from this object's own OnTriggerEnter2D, and
 * both reach OnTriggerEnter. That method passes unit-tagged colliders to
 * SwordUnitCollisionCmp.Process. Only when Process reports a hit is the BulletExplosionCmp, if
 * present, played at the contact point.
 */
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// 剣ですよー
	/// </summary>
	[RequireComponent(typeof(SwordUnitCollisionCmp))]
	public sealed class SwordCollisionCmp : WeaponComponent
	{
		SwordUnitCollisionCmp _unitCollider;
		bool _hasUnitCollider;

		BulletExplosionCmp _bulletExplosionCmp;
		bool _hasBulletExplosionCmp;

		// 当たり判定
		TargetFilter _enemyKind = TargetFilter.AllEnemies;

		protected override void Awake()
		{
			base.Awake();
			_unitCollider = GetComponent<SwordUnitCollisionCmp>();
			_hasUnitCollider = _unitCollider != null;

			_bulletExplosionCmp = GetComponent<BulletExplosionCmp>();
			_hasBulletExplosionCmp = _bulletExplosionCmp != null;
			if (_hasBulletExplosionCmp)
			{
				// Sword hits play the explosion without shaking the camera.
				_bulletExplosionCmp.EnableShakeCamera = false;
			}

			var detectors = GetComponentsInChildren<TriggerEventDetector>();
			SetDetectors(detectors);
		}

		/// <summary>
		/// Called from Awake and again by WeaponModelCmp for its model's detectors, and each call
		/// adds a subscription.
		/// </summary>
		public void SetDetectors(TriggerEventDetector[] detectors)
		{
			foreach (var detector in detectors)
			{
				detector.TriggerEntered += OnTriggerDetectorEnter;
			}
		}

		public bool Filter(Unit2 entity)
		{
			return _enemyKind.IsTargetType(weaponController.Owner, entity);
		}

		void OnTriggerDetectorEnter(TriggerEventDetector detector, Collider2D other)
		{
			OnTriggerEnter(detector.Collider, other);
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			OnTriggerEnter(GetComponent<Collider2D>(), other);
		}

		void OnTriggerEnter(Collider2D cashCollider, Collider2D otherCollider)
		{
			if (otherCollider.CompareTag(Tags.UnitTag))
			{
				if (!_hasUnitCollider)
				{
					return;
				}

				if (!_unitCollider.Process(otherCollider.gameObject))
				{
					return;
				}

				if (!_hasBulletExplosionCmp)
				{
					return;
				}

				// pointB lies on the other collider, so the effect appears on the unit.
				var distance = cashCollider.Distance(otherCollider);
				_bulletExplosionCmp.HitObject(distance.pointB);
			}
		}
	}
}
