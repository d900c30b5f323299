/*
 * Decides whether a bullet touching a collider bounces off or counts as a hit. Process reflects
 * the bullet through BaseMove or reports a hit, forwards it to the bullet's modifiers via
 * DispatchAbilityHit and hands visuals to BulletExplosionCmp. A bounce opens a one-frame window in
 * BounceRoutine during which later contacts return Bounce with no effect; Init closes that window
 * for a reused bullet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.Abilities;
using Utils;
namespace Rebellion
{
	public class BulletObjectCollisionCmp : UnitComponent, IInitializable
	{
		protected BulletDieCmp dieCmp;
		protected bool hasDie;
		protected BulletCollisionCmp collisionCmp;
		protected Collider2D bodyCollider;
		protected BulletCmp bullet;
		protected BulletExplosionCmp explosion;
		protected bool isBouncing = false;
		protected override void Awake()
		{
			base.Awake();
			dieCmp = GetComponent<BulletDieCmp>();
			hasDie = dieCmp != null;
			collisionCmp = GetComponent<BulletCollisionCmp>();
			bodyCollider = GetComponent<Collider2D>();
			bullet = GetComponent<BulletCmp>();
			explosion = GetComponent<BulletExplosionCmp>();
		}
		
		public virtual HitResult Process(Collider2D collider2D)
		{
			// Taken by Bounce-flagged bullets and, inside the window, by any bullet; only a
			// contact outside the window moves and reflects it.
			if (bullet.BulletFlags.HasFlag (BulletFlags.Bounce) || isBouncing) {
				if (!isBouncing) {
					if (castResults == null) castResults = new RaycastHit2D [5];
                    
					var layerMask = (LayerMask)(1 << collider2D.gameObject.layer);
					ContactFilter2D filter2d = new ContactFilter2D ();
					filter2d.SetLayerMask (layerMask);
					filter2d.useLayerMask = true;
					filter2d.useTriggers = true;

					// Steps back by velocity times 0.02 and casts forward over twice that:
					// velocity (10,0) moves back 0.2 units and casts 0.4, to read the surface
					// normal of the collider hit.
					var delta = 0.02f;
					var position = transform.position;
					var baseMove      = GetComponent<BaseMove>();
					var velocity = baseMove.GetVelocity();
					Vector3 direct   = baseMove.GetDirect();

					transform.position = position - velocity * delta;
					// Fallbacks if the cast misses that collider or its hit lies beyond the
					// five-slot buffer: reversed direction as normal, original position as
					// centroid.
					Vector2 normal     = -direct;
					Vector2 centroid   = position;
					float fraction     = 0f;

					var castCount = bodyCollider.Cast(direct, filter2d, castResults, velocity.magnitude * delta * 2f);
					for (var i = 0; i < castCount; ++i)
					{
						var hit = castResults[i];
						if (hit.collider == collider2D)
						{
							normal = hit.normal;
							fraction = hit.fraction;
							centroid = hit.centroid;
							break;
						}
					}

					// Subtracting the collider offset places the collider, not the transform
					// origin, at the hit centroid.
					transform.position = centroid - bodyCollider.offset + normal * fraction;

					if (baseMove.Reflect(normal))
					{
						/// 无敌一小段时间
						this.StartCoroutine(BounceRoutine());
					
						var hitPosition = GetContactPoint(collider2D);
						DispatchAbilityHit(collider2D, HitEffectKind.DirectionBlock, hitPosition);
					
						if(explosion)
						{
							explosion.Bounce(hitPosition);
						}
					}
				}
				return HitResult.Bounce;
			}

			var contactPoint = GetContactPoint(collider2D);
			DispatchAbilityHit(collider2D, HitEffectKind.DirectionBlock, contactPoint);
			if(explosion)
			{
				explosion.HitObject(contactPoint);
			}
            // Destruction needs a BulletDieCmp plus a BulletCollisionCmp whose DieOnCollision is
            // set.
            if(hasDie && collisionCmp.DieOnCollision)
            {
                dieCmp.Die(null, null, true);
            }
            return HitResult.Hitted;
		}
		
		protected void DispatchAbilityHit(Collider2D collider2D, Unit2 attacker, Vector3 contactPoint)
        {
            var me = GetComponent<UnitModifierCmp>();
            if (me)
            {
                // The args are pooled and released once every modifier has seen them, so a handler
                // must not keep the reference.
                var abilityArgs = ObjectPool<ColliderEventArgs>.Get().Initialize(collider2D, attacker, contactPoint);
                me.ForEach(ability => { ability.RaiseEvent(ModifierTokens.TokenIndia, abilityArgs); });
                ObjectPool<ColliderEventArgs>.Release(abilityArgs);
            }
        }

        protected IEnumerator BounceRoutine()
		{
			isBouncing = true;
			// Yielding 0 waits one frame, so the window lasts exactly one frame.
			yield return 0;
			isBouncing = false;
		}

        private RaycastHit2D[] castResults;
		public void Init(Unit2 owner)
		{
			// Clears the window so a reused bullet does not start with contacts ignored.
			isBouncing = false;
		}
		/// <summary>
		/// 计算被击中的位置
		/// </summary>
		protected virtual Vector2 GetContactPoint(Collider2D collider2D)
		{
			// Returns the nearest point on the other collider, falling back to the bullet's
			// position if the query is invalid.
			var result = bodyCollider.Distance(collider2D);
			if (result.isValid)
			{
				return result.pointB;
			}
			return transform.position;
		}
	}
}
