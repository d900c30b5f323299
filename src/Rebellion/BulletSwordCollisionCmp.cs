/*
 * Resolves a bullet meeting a blocking object, usually another bullet. Process returns true only
 * when this bullet is stopped; otherwise it may reflect, or knock back the other bullet's owner.
 */
using UnityEngine;

namespace Rebellion
{
	public sealed class BulletSwordCollisionCmp : MonoBehaviour
	{
		private BulletCmp _Bullet;
		private BulletDieCmp _Die;
		private bool _isValidDie;
		private BaseMove _Move;
		private void Awake()
		{
			_Bullet = GetComponent<BulletCmp>();
			_Die = GetComponent<BulletDieCmp>();
			_isValidDie = _Die != null;
			_Move = GetComponent<BaseMove>();
		}

		public bool Process(Collider2D collider2D)
		{
			// Bounce reflects using the reversed direction as normal; Block destroys the bullet if
			// it has a BulletDieCmp; other kinds fall through.
			switch (_Bullet.BlockType)
			{
				case BlockKind.Bounce:
                    _Move.Reflect(-_Move.GetDirect());
					return false;
				case BlockKind.Block:
					if (_isValidDie)
					{
						_Die.Die(null, null, true);
					}
					return true;
			}

			bool isPierce = _Bullet.BulletFlags.HasFlag(BulletFlags.Pierce);
			// 如果配置了击飞，并且子弹为非穿透子弹则击飞对方子弹
			if (_Bullet.KnockBack && !isPierce)
			{
				var knockbackDistance = _Bullet.Data.KnockbackDistance;
				// Runs only for a positive distance, and the collider must carry a BulletCmp; the
				// push follows this bullet's direction.
				if (knockbackDistance > 0)
				{
					var otherBullet = collider2D.GetComponent<BulletCmp>();
					if (otherBullet.AttachedItem != null)
					{
						var owner = otherBullet.AttachedItem.Owner;
						if (owner != null)
						{
							var movement = owner.GetSceneComponent<MovementCmp>();
							if (movement)
							{
								var direction = GetComponent<BaseMove>().GetDirect();
								movement.Knockback(direction, knockbackDistance, true);
							}
						}
					}
				}
			}
			
			return false;
		}
	}
}
