/*
 * On hitting a non-unit object, the frisbee tries to bounce; once the budget is spent it dies, if
 * it can, and reports Hitted, otherwise Bounce.
 */
namespace Rebellion {
    using UnityEngine;
    
    public sealed class FrisbeeObjCollisionCmp : BulletObjectCollisionCmp {
        FrisbeeBulletCmp frisbee;

        protected override void Awake() {
            base.Awake();
            frisbee = GetComponent<FrisbeeBulletCmp>();
        }

        public override HitResult Process(Collider2D other) {
            if(frisbee.Bounce(other)) {
                if(hasDie) {
                    dieCmp.Die(null, null, true);   
                }
                return HitResult.Hitted;
            }
            return HitResult.Bounce;
        }
    }
}
