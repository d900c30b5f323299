/*
 * Makes a bullet rebound off what it hits, up to BounceTimes bounces per life. Both frisbee
 * collision components call Bounce. It rewinds the body to the previous frame's position, pushes
 * it out of overlapping colliders on the struck layer, casts along the velocity to find the
 * surface, places the body at the hit centroid and reflects the mover about the averaged normal. A
 * true return tells the caller the bounces are used up.
 */
namespace Rebellion
{
    using UnityEngine;

    [RequireComponent(typeof(LinearMove))]
    [RequireComponent(typeof(FrisbeeObjCollisionCmp))]
    [RequireComponent(typeof(FrisbeeUnitCollisionCmp))]
    public sealed class FrisbeeBulletCmp : BulletCmp
    {
        public int BounceTimes = 3;

        private Collider2D bodyCollider;
        private int remainingBounces;
        private BulletExplosionCmp explosionCmp;
        private bool hasExplosion;
        private bool canBounce = true;
        private Vector2 lastPosition;

        protected override void Awake()
        {
            base.Awake();
            bodyCollider = GetComponent<Collider2D>();
            explosionCmp = GetComponent<BulletExplosionCmp>();
            hasExplosion = explosionCmp != null;
        }

        /// <summary>
        /// Restores the bounce budget and clears the one-bounce-per-frame lock for a fresh life.
        /// </summary>
        public override void StartLife()
        {
            base.StartLife();
            remainingBounces = BounceTimes;
            lastPosition = transform.position;
            canBounce = true;
        }

        /// <summary>
        /// Records this frame's position for the rewind in Bounce and reopens the bounce lock, so
        /// at most one bounce is handled between Updates.
        /// </summary>
        private void Update()
        {
            lastPosition = transform.position;
            if (!canBounce)
            {
                canBounce = true;
            }
        }

        public bool Bounce(Collider2D other)
        {
            if (!canBounce)
                return false;
            if (controller.Data.IsActive)
                return false;

            // With BounceTimes 3, the first three calls leave 2, 1 and 0 and bounce; the fourth
            // drops to -1 and returns true without moving.
            remainingBounces--;
            if (remainingBounces < 0)
                return true;

            canBounce = false;
            bodyCollider.attachedRigidbody.position = lastPosition;
            // Only colliders on the same layer as the struck one, triggers included, take part in
            // depenetration and in the cast.
            LayerMask layerMask = (LayerMask)(1 << other.gameObject.layer);
            ContactFilter2D contactFilter;
            contactFilter = default(ContactFilter2D);
            contactFilter.SetLayerMask(layerMask);
            contactFilter.useLayerMask = true;
            contactFilter.useTriggers = true;
            var hits = new Collider2D[10];
            int count = bodyCollider.OverlapCollider(contactFilter, hits);
            if (count > 0)
            {
                Vector2 v = Vector2.zero;
                for (int i = 0; i < count; i++)
                {
                    ColliderDistance2D da = bodyCollider.Distance(hits[i]);
                    // Distance is negative while overlapping, so normal times distance points away
                    // from each collider, and the sum is the combined push-out.
                    v += da.normal * da.distance;
                }
                bodyCollider.attachedRigidbody.position += v;
            }

            var castHits = new RaycastHit2D[10];
            var velocity = (Vector2)Mover.GetVelocity();
            // Casts one velocity length ahead; the average centroid becomes the new position and
            // the normalized sum of normals becomes the reflection axis.
            count = bodyCollider.Cast(velocity, contactFilter, castHits, velocity.magnitude);
            if (count > 0)
            {
                var n = Vector2.zero;
                var first = Vector2.zero;
                for (int i = 0; i < count; i++)
                {
                    var castHit = castHits[i];
                    n = n + castHit.normal;
                    first += castHit.centroid;
                }
                n.Normalize();

                first /= count;

                var position = first;
                bodyCollider.attachedRigidbody.position = position;

                Mover.Reflect(n);

                if (hasExplosion)
                {
                    explosionCmp.HitObject(bodyCollider.attachedRigidbody.position);
                }
            }

            return false;
        }

        public override void OnDestroyed(Unit2 unit, bool pooled) { }
    }
}
