/*
 * Handles a laser meeting a non-unit collider. A bouncing bullet reflects the beam off the surface
 * and continues it with the remaining range; otherwise the beam ends at the hit point. The hit
 * always comes from the laser's LastHit, and hit effects play at most once per effectCooldown.
 */
using System.Collections;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(LaserBulletBaseCmp))]
    public class LaserBulletObjectCollisionCmp : BulletObjectCollisionCmp
    {
        
        
        private LaserBulletBaseCmp laserBullet;

        protected override void Awake()
        {
            base.Awake();
            laserBullet = bullet as LaserBulletBaseCmp;
        }
        
        public override HitResult Process(Collider2D other)
        {
            HitResult result;

            if ((bullet.BulletFlags & BulletFlags.Bounce) != 0
                || isBouncing)
            {
                // Only a contact made while not already bouncing reflects; later calls just report
                // Bounce.
                if (!isBouncing)
                {
                    var hitInfo = laserBullet.LastHit;
                    Vector2 hitPoint = hitInfo.point;
                    var hitPoints = laserBullet.HitPoints;
                    // The incoming direction is the hit minus the last beam point, so it must be
                    // taken before AddNewHitPoint appends the hit itself, which would make it
                    // zero.
                    var reflectDir =
                        Vector2.Reflect(hitPoint - hitPoints[hitPoints.Count - 1],
                            hitInfo.normal);
                    laserBullet.AddNewHitPoint(hitPoint);
                    laserBullet.LaserPropagate(hitPoint, reflectDir);
                    StartCoroutine(BounceRoutine());
    
                    //播放反射碰撞效果
                    DispatchAbilityHit(other, controller.Data, hitPoint);
                    if (explosion && canPlayEffect)
                    {
                        StartCoroutine(BounceCooldown());
                        explosion.Bounce(hitPoint, false);
                    }
                }

                result = HitResult.Bounce;
            }
            else
            {
                var lastHit = laserBullet.LastHit;
                Vector2 hitPoint = lastHit.point;
                laserBullet.AddNewHitPoint(hitPoint);
                DispatchAbilityHit(other, controller.Data, hitPoint);
                if (explosion && canPlayEffect)
                {
                    StartCoroutine(BounceCooldown());
                    explosion.HitObject(hitPoint);
                }

                // LaserBulletBaseCmp turns DieOnCollision off in Awake, so a laser normally does
                // not die here.
                if (hasDie && collisionCmp.DieOnCollision)
                {
                    dieCmp.Die(null, null, true);
                }

                result = HitResult.Hitted;
            }

            return result;
        }
        
        /// <summary>
        /// 攻击效果突发间隔
        /// </summary>
        private float effectCooldown = 0.5f;
        /// <summary>
        /// 关键的防止伤害特效触发过度的flag
        /// </summary>
        private bool canPlayEffect = true;

        /// <summary>
        /// Blocks effects for effectCooldown seconds after one plays.
        /// </summary>
        protected IEnumerator BounceCooldown()
        {
            canPlayEffect = false;
            yield return new WaitForSeconds(effectCooldown);
            canPlayEffect = true;
        }

        /// <summary>
        /// A laser makes no physical contact, so the box-cast hit stands in for it.
        /// </summary>
        protected override Vector2 GetContactPoint(Collider2D other)
        {
            return laserBullet.LastHit.point;
        }

    }
}
