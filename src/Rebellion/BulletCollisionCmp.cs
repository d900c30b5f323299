/*
 * Routes a bullet's 2D trigger contacts by the other collider's tag to optional handler components
 * and reports a HitResult. Object, unit and sword handlers are fetched once in Awake along with
 * presence flags. Oil is ignited only when the owning BulletCmp carries the Fire flag. Tags not
 * handled, and any contact while controller.Data.IsActive is true, yield NotHit.
 */
using UnityEngine;

namespace Rebellion
{
	public class BulletCollisionCmp : UnitComponent
	{
		protected BulletObjectCollisionCmp ObjectCollision;

		protected bool hasObjectCollision;

		protected BulletSwordCollisionCmp SwordCollision;

		protected bool hasSwordCollision;

		protected BulletUnitCollisionCmp UnitCollision;

		protected bool hasUnitCollision;

		protected BulletExplosionCmp ExplosionCollision;

		protected bool hasExplosionCollision;

		[SerializeField]
		protected bool _dieOnCollision = true;

		protected BulletCmp Bullet;
		public bool DieOnCollision
		{
			get
			{
				return _dieOnCollision;
			}
			set
			{
				_dieOnCollision = value;
			}
		}


		protected Collider2D Collider;

		protected TargetFilter ContactFilter = TargetFilter.AllEnemies;

		protected override void Awake()
		{
			base.Awake();
			ObjectCollision = GetComponent<BulletObjectCollisionCmp>();
			hasObjectCollision = ObjectCollision != null;
			SwordCollision = GetComponent<BulletSwordCollisionCmp>();
			hasSwordCollision = SwordCollision != null;
			UnitCollision = GetComponent<BulletUnitCollisionCmp>();
			hasUnitCollision = UnitCollision != null;
			ExplosionCollision = GetComponent<BulletExplosionCmp>();
			hasExplosionCollision = ExplosionCollision != null;
			Bullet = GetComponent<BulletCmp>();
			Collider = GetComponent<Collider2D>();
		}

		/// <summary>
		/// Tests a unit against the all-enemies filter relative to the controller's owner.
		/// </summary>
		public bool Filter(Unit2 unit)
		{
			return ContactFilter.IsTargetType(controller.Owner, unit);
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			Collision(other);
		}

		public HitResult Collision(Collider2D other)
		{
			// No contact is processed while controller.Data.IsActive is true.
			if (controller.Data.IsActive)
			{
				return HitResult.NotHit;
			}
			if (other.CompareTag(Tags.ObjectTag))
			{
				if (hasObjectCollision)
				{
					return ObjectCollision.Process(other);
				}
				return HitResult.NotHit;
			}
			if (other.CompareTag(Tags.UnitTag))
			{
				// If a unit handler exists and reports NotHit, processing stops there. Without a
				// unit handler the result stays NotHit even though the explosion block still runs.
				HitResult result = HitResult.NotHit;
				if (hasUnitCollision)
				{
					result = UnitCollision.Process(other);
					if (result == HitResult.NotHit)
					{
						return result;
					}
				}
				if (hasExplosionCollision)
				{
					BodyController body = other.GetComponent<BodyController>();
					if (body != null && body.ModelCmp != null)
					{
						UnitController unitController = body.ModelCmp.GetComponent<UnitController>();
						if (unitController != null && unitController.Data != null)
						{
							unitController.Data.IsCombatant();
						}
					}
				}
				return result;
			}
			if (other.CompareTag(Tags.SwordTag))
			{
				HitResult result = HitResult.NotHit;
				if (hasSwordCollision)
				{
					result = SwordCollision.Process(other) ? HitResult.Hitted : HitResult.NotHit;
				}
				return result;
			}
			// Any oil contact by a Fire bullet counts as Hitted, even when the collider has no
			// OilCmp.
			if (other.CompareTag(Tags.OilTag) && Bullet != null && (Bullet.BulletFlags & BulletFlags.Fire) != 0)
			{
				OilCmp oil = other.GetComponent<OilCmp>();
				if (oil != null)
				{
					oil.SetFire();
				}
				return HitResult.Hitted;
			}
			return HitResult.NotHit;
		}

		/// <summary>
		/// Returns the nearest point on the other collider when Unity reports a valid distance, and
		/// the bullet's own position otherwise.
		/// </summary>
		protected Vector2 GetContactPoint(Collider2D other)
		{
			ColliderDistance2D colliderDistance2D = Collider.Distance(other);
			if (colliderDistance2D.isValid)
			{
				return colliderDistance2D.pointB;
			}
			return base.transform.position;
		}
	}
}
