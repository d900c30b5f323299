/*
 * Applies one particle-bullet hit to the unit owning the given collider. Process returns NotHit
 * when no UnitController is found in the collider's parents or Collision.Filter rejects its data;
 * otherwise it returns Hitted, even when the unit has no HurtBaseCmp and takes no damage.
 */
using UnityEngine;

namespace Rebellion
{
    public class ParticleBulletUnitCollisionCmp : BulletUnitCollisionCmp
    {
        public override HitResult Process(Collider2D collider)
        {
            var target = collider.GetComponentInParent<UnitController>();
            if (!target)
            {
                return HitResult.NotHit;
            }

            if (!Collision.Filter(target.Data))
            {
                return HitResult.NotHit;
            }
            // The hit point is this component's position, not the contact point.
            var hitPosition = transform.position;

            var hurtCmp = target.GetComponent<HurtBaseCmp>();
            if (hurtCmp)
            {
                var damageType = Bullet.GetDamageType(target);
                var damageData = new DamageInfo(Bullet.Damage, Bullet.addDamage, false, damageType, true);
                damageData.Bullet = Bullet.Data;

                NotifyAttackLanded(target.Data, controller.Data, hitPosition, ref damageData);
                hurtCmp.TakeDamage(controller.Owner, damageData);
                NotifyAttackLandedAfter(target.Data, controller.Data, hitPosition, damageData);
                HandleHitDebuff(target.Data, controller.Data);
            }
            return HitResult.Hitted;
        }
    }
}
