/*
 * Frisbee version of unit collision. Unlike the base class, it skips the damaged-units check, the
 * HitUnit hook, heavy hits and the explosion buff, and it damages any filtered unit with a
 * HurtBaseCmp on each contact. Piercing frisbees pass through without knockback or bouncing;
 * others knock back, then bounce, and die once the bounce budget is spent.
 */
namespace Rebellion {
    using UnityEngine;
    
    public sealed class FrisbeeUnitCollisionCmp : BulletUnitCollisionCmp {
        FrisbeeBulletCmp frisbee;

        protected override void Awake() {
            base.Awake();
            frisbee = GetComponent<FrisbeeBulletCmp>();
        }

        public override HitResult Process(Collider2D other) {
            var unit = other.GetComponentInParent<UnitController>();
            if (!unit)
                return HitResult.NotHit;
            if (!Collision.Filter(unit.Data))
                return HitResult.NotHit;
            var hitPoint = this.GetHitPoint(other);
            var isPierce = (frisbee.BulletFlags & BulletFlags.Pierce) != 0;

            var hurt = unit.GetComponent<HurtBaseCmp>();
            if(hurt) {
                var damageKind = frisbee.GetDamageType(unit);
                // Frisbee damage is never marked melee, and the bullet data is not attached to the
                // damage info.
                var damageInfo = new DamageInfo(frisbee.Damage, frisbee.addDamage, false, damageKind, true);
                NotifyAttackLanded(unit.Data, controller.Data, hitPoint, ref damageInfo);
            
                hurt.TakeDamage(controller.Data.Owner, damageInfo);
                NotifyAttackLandedAfter(unit.Data, controller.Data, hitPoint, damageInfo);
                HandleHitDebuff(unit.Data, controller.Data);
            }

            if (frisbee.KnockBack && !isPierce) {
                float knockbackDistance = Bullet.Data.KnockbackDistance;
                if (knockbackDistance > 0f) {
                    MovementCmp movement = unit.GetComponent<MovementCmp>();
                    if (movement) {
                        movement.Knockback(GetComponent<BaseMove>().GetDirect(), knockbackDistance, true);
                    }
                }
            }

            if (isPierce)
                return HitResult.Pierce;

            // A unit hit consumes a bounce just as a wall does; the result tells the caller
            // whether the frisbee rebounded or ended.
            if (frisbee.Bounce(other.GetComponent<Collider2D>()) ) {
                if(HasDie) {
                    Die.Die(null, null, true);   
                }
                return HitResult.Hitted;
            }
            return HitResult.Bounce;
        }
    }
}
