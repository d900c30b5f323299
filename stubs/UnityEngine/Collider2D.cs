// Stands in for Unity's 2D colliders and Rigidbody2D: shapes and body values; bodies move by their velocity at each fixed step (Physics2D.Simulate), no solver; a collider's bounds follow its transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        private static readonly List<Collider2D> s_All = new List<Collider2D>();

        public Collider2D()
        {
            lock (s_All)
                s_All.Add(this);
        }

        /// <summary>The colliders not yet destroyed.</summary>
        internal static Collider2D[] All()
        {
            lock (s_All)
            {
                s_All.RemoveAll(c => c == null);
                return s_All.ToArray();
            }
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>The shape's half size before the transform's scale.</summary>
        protected virtual Vector2 Extents => Vector2.zero;

        /// <summary>The shape's centre before the transform's scale, offset included.</summary>
        protected virtual Vector2 Center => offset;

        /// <summary>
        /// An axis-aligned box built from position, per-axis scale and the shape's box, with
        /// rotation ignored; Unity boxes the turned shape and scales a circle's radius by the
        /// larger axis scale.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 position = transform.position;
                Vector2 center = Center;
                Vector2 extents = Extents;
                var worldCenter = new Vector3(position.x + center.x * scale.x, position.y + center.y * scale.y, position.z);
                var size = new Vector3(2f * extents.x * Mathf.Abs(scale.x), 2f * extents.y * Mathf.Abs(scale.y), 0f);
                return new Bounds(worldCenter, size);
            }
        }

        /// <summary>
        /// Tests the bounds box, so a point in a circle's corner counts as inside, unlike Unity,
        /// which tests the shape itself.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            Bounds own = bounds;
            return Physics2D.Overlap(contactFilter, this, results, c => Physics2D.Intersects(c.bounds, own.center, own.extents));
        }

        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Cast(direction, new ContactFilter2D { useTriggers = true }, results, distance);

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            Bounds own = bounds;
            RaycastHit2D[] hits = Physics2D.Cast(own.center, own.size, direction, distance, contactFilter, this);
            int count = Mathf.Min(hits.Length, results.Length);
            System.Array.Copy(hits, results, count);
            return count;
        }

        /// <summary>The gap between the two bounds; negative when they overlap.</summary>
        public ColliderDistance2D Distance(Collider2D collider)
        {
            if (collider == null)
                return default;
            // Measured between the two boxes, not the shapes Unity uses: unit-wide boxes on one
            // row centred at x 0 and 3 give pointA x 0.5, pointB x 2.5 and distance 2.
            Bounds a = bounds, b = collider.bounds;
            Vector2 pointA = a.ClosestPoint(b.center);
            Vector2 pointB = b.ClosestPoint(pointA);
            Vector2 gap = pointB - pointA;
            bool overlapped = Physics2D.Intersects(b, a.center, a.extents);
            return new ColliderDistance2D
            {
                pointA = pointA,
                pointB = pointB,
                normal = gap.sqrMagnitude > 0f ? gap.normalized : ((Vector2)(b.center - a.center)).normalized,
                distance = overlapped ? -Mathf.Min(a.extents.x + b.extents.x - Mathf.Abs(a.center.x - b.center.x), a.extents.y + b.extents.y - Mathf.Abs(a.center.y - b.center.y)) : gap.magnitude,
                isValid = true,
            };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        protected override Vector2 Extents => size * 0.5f;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        protected override Vector2 Extents => new Vector2(radius, radius);
    }

    /// <summary>A shape given by points; its bounds are the points' box.</summary>
    public abstract class PointsCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];

        protected override Vector2 Extents
        {
            get
            {
                GetBox(out Vector2 min, out Vector2 max);
                return (max - min) * 0.5f;
            }
        }

        protected override Vector2 Center
        {
            get
            {
                GetBox(out Vector2 min, out Vector2 max);
                return offset + (min + max) * 0.5f;
            }
        }

        private void GetBox(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            for (int i = 0; i < points.Length; i++)
            {
                min = i == 0 ? points[i] : Vector2.Min(min, points[i]);
                max = i == 0 ? points[i] : Vector2.Max(max, points[i]);
            }
        }
    }

    public class PolygonCollider2D : PointsCollider2D
    {
    }

    public class EdgeCollider2D : PointsCollider2D
    {
    }

    /// <summary>Holds its body values; forces change the velocity. At each fixed step a simulated Dynamic or Kinematic
    /// body moves its transform by its velocity, or to the position given to MovePosition (Physics2D.Simulate).</summary>
    public class Rigidbody2D : Component
    {
        private static readonly List<Rigidbody2D> s_All = new List<Rigidbody2D>();
        private bool sleeping;
        private Vector2? moveTo;

        public Rigidbody2D()
        {
            lock (s_All)
                s_All.Add(this);
        }

        /// <summary>The bodies not yet destroyed.</summary>
        internal static Rigidbody2D[] All()
        {
            lock (s_All)
            {
                s_All.RemoveAll(b => b == null);
                return s_All.ToArray();
            }
        }

        /// <summary>One fixed step: a pending MovePosition, else the velocity times the step.</summary>
        internal void Step(float dt)
        {
            Vector2? target = moveTo;
            moveTo = null;
            // Unlike Unity, no gravity, drag, rotation or contact is applied: only the position
            // moves.
            if (!simulated || bodyType == RigidbodyType2D.Static || !gameObject.IsLive)
                return;
            if (target.HasValue)
                position = target.Value;
            else if (velocity != Vector2.zero)
                position += velocity * dt;
        }

        public RigidbodyType2D bodyType { get; set; }
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        public RigidbodyInterpolation2D interpolation { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        /// <summary>Moves the body to position at the next fixed step.</summary>
        public void MovePosition(Vector2 position) => moveTo = position;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            float scale = mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime;
            velocity += force * (scale / mass);
            sleeping = false;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            float scale = mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime;
            // Divides by mass, where Unity divides by the body's rotational inertia.
            angularVelocity += torque * (scale / mass);
            sleeping = false;
        }

        /// <summary>
        /// Always false here, since nothing sets sleeping to true; Unity lets a body at rest fall
        /// asleep.
        /// </summary>
        public bool IsSleeping() => sleeping;
        public void WakeUp() => sleeping = false;
    }

    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static,
    }
}
