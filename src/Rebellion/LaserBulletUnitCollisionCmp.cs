/*
 * Handles a laser meeting units. It ends the beam at units that stop it and allows damage on a
 * unit only once per the laser's damage interval. Pierce effects play once per recorded unit.
 * Chaining bends the beam toward the nearest eligible unit and continues it with LaserPropagate.
 */
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(LaserBulletBaseCmp))]
    public class LaserBulletUnitCollisionCmp : BulletUnitCollisionCmp
    {
        private LaserBulletBaseCmp laserBullet;

        protected override void Awake()
        {
            base.Awake();
            laserBullet = Bullet as LaserBulletBaseCmp;
        }
        
        
        
        /// <summary>
        /// Returns true only when the unit is not yet recorded in the laser's damage times, and
        /// then records it. Later frames on the same unit give false until the entry expires.
        /// </summary>
        public override bool HitUnit(UnitController target, Vector2 hitPoint,
            HitResult result)
        {
            if (result == HitResult.Hitted)
            {
                laserBullet.AddNewHitPoint(hitPoint);
            }
            
            if (!laserBullet.DamagedUnit(target))
            {
                laserBullet.AddDamagedUnit(target);
                return true;
            }
            return false;
        }
        
        public override void Pierce(Unit2 target, Vector2 hitPoint)
        {
            if (!DamagedUnits)
            {
                DamagedUnits = GetComponent<DamagedUnitsCmp>();
            }

            // The pierce effect plays only when AddUnit reports the unit as newly added.
            if (DamagedUnits.AddUnit(target))
            {
                if (Explosion)
                {
                    Explosion.PierceUnit(hitPoint, false);
                }
            }
        }

        public override bool Chain(Unit2 source, Vector2 hitPoint)
        {
            if (!DamagedUnits)
            {
                DamagedUnits = GetComponent<DamagedUnitsCmp>();
            }
            DamagedUnits.AddUnit(source);
            

            bool ret = true;
            Vector3 position = controller.transform.position;
            // Candidates are searched around the controller's position on the body layer, up to
            // the buffer's size.
            int count = Physics2D.OverlapCircleNonAlloc(position, ChainRadius, OverlapBuffer,
                1 << GameLayers.BodyLayer);
            if (count > 0)
            {
                float minDis = float.MaxValue;
                Vector2 offset = Vector2.right;
                bool hasNearTarget = false;
                for (var i = 0; i < count; i++)
                {
                    var candidate = OverlapBuffer[i];
                    var unit = candidate.GetComponentInParent<UnitController>();
                    // Eligible units pass the collision filter and are not yet recorded, which
                    // excludes the source added above.
                    if (unit != null
                        && Collision.Filter(unit.Data)
                        && !DamagedUnits.HasUnit(unit.Data))
                    {
                        var targetCenter = (Vector2)candidate.transform.position + candidate.offset;
                        var toTarget = targetCenter - hitPoint;
                        var distance = toTarget.magnitude;

                        // Skips targets with a bullet-object collider in between. Example: clear
                        // units at distances 3 and 5 pick the one at 3.
                        if (!Physics2D.Raycast(hitPoint, toTarget, distance, 1 << GameLayers.BulletObjectLayer))
                        {
                            if (distance < minDis)
                            {
                                if (!hasNearTarget)
                                {
                                    hasNearTarget = true;
                                }

                                minDis = distance;
                                offset = toTarget;
                            }
                        }
                    }
                }

                if (hasNearTarget)
                {
                    // The beam gets a point at the source hit and a new segment toward the chosen
                    // target, spending the remaining range.
                    laserBullet.AddNewHitPoint(hitPoint);
                    laserBullet.LaserPropagate(hitPoint,
                        offset.normalized);
                    if (Explosion)
                    {
                        Explosion.HitUnit(hitPoint, source, false);
                    }
                }
                else
                {
                    // Candidates were found but none qualified.
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the box-cast hit, since a laser makes no physical contact.
        /// </summary>
        protected override Vector2 GetHitPoint(Collider2D other)
        {
            return laserBullet.LastHit.point;
        }
    }
}
