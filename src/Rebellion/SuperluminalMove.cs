/*
 * Moves a bullet instantly rather than over time. Each Move casts the collider ahead by Distance,
 * then either jumps the full distance or steps through the hits, passing each one to the bullet's
 * collision handler. Speed and lifetime queries report zero or fixed values, because nothing
 * travels between frames.
 */
using UnityEngine;
namespace Rebellion
{
	[RequireComponent(typeof(Rigidbody2D)), RequireComponent(typeof(Collider2D))]
	public class SuperluminalMove : BaseMove
	{
		public bool flipxWhenLeft;

		public float Distance = 50f;

		protected Collider2D Collider;

		protected Rigidbody2D Body;

		protected BulletCollisionCmp Bullet;

		private Vector3 moveDirection;

		/// <summary>
		/// Buffer for cast results, so no more than ten hits along the path are reported.
		/// </summary>
		private readonly RaycastHit2D[] castHits = new RaycastHit2D[10];

		protected override void Awake()
		{
			base.Awake();
			Body = GetComponent<Rigidbody2D>();
			Collider = GetComponent<Collider2D>();
			Bullet = GetComponent<BulletCollisionCmp>();
		}

		public override void Move(Vector3 direction, float speed)
		{
			base.Move(direction, speed);
			moveDirection = direction;
			if (SetRotationAtStartMove)
			{
				if (flipxWhenLeft)
				{
					float xAngle = 0f;
					int zSign = 1;
					// Leftward moves flip around x and negate the z angle, so the sprite is
					// mirrored rather than upside down.
					if (direction.x < 0f)
					{
						xAngle = 180f;
						zSign = -1;
					}
					float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
					base.transform.rotation = Quaternion.Euler(xAngle, 0f, (float)zSign * angle);
				}
				else
				{
					base.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
				}
			}
			int hitCount = Collider.Cast(moveDirection, castHits, Distance);
			if (hitCount == 0)
			{
				Body.MovePosition(base.transform.position + moveDirection * Distance);
				return;
			}
			// Hits are visited in cast order. The loop stops as soon as the bullet controller's
			// IsActive flag is set, so later hits are skipped.
			for (int i = 0; i < hitCount; i++)
			{
				if (Bullet.Controller.Data.IsActive)
				{
					break;
				}
				Body.MovePosition(castHits[i].point);
				base.transform.position = castHits[i].point;
				Bullet.Collision(castHits[i].collider);
			}
		}

		public override Vector3 GetVelocity()
		{
			return Vector3.zero;
		}

		public override bool Reflect(Vector3 normal)
		{
			if (Vector3.Angle(Body.velocity, normal) > 90f)
			{
				Vector2 vector = Vector2.Reflect(moveDirection, normal);
				// Runs Move again along the reflected direction, which casts and jumps at once.
				Move(vector.normalized, vector.magnitude);
				_bulletCmp.AdjustShadowPosition(_bulletCmp.ShadowHeight);
				return true;
			}
			return false;
		}

		public override float CalcLifeTime(float speed, float range)
		{
			return 0f;
		}

		public override float CalcMoveRange(float speed, float lifeTime)
		{
			return Distance;
		}

		public override float CalcEndSpeed(float speed, float lifeTime)
		{
			return speed;
		}

		public override float CalcStartSpeed(float speed, float lifeTime)
		{
			return speed;
		}

		public override Vector3 GetDirect()
		{
			return moveDirection;
		}

		public override float GetSpeed()
		{
			return 0f;
		}
	}
}
