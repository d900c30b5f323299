// Stands in for Unity's 2D physics: queries answer from the enabled colliders' bounds (box casts ignore the angle); each fixed step moves bodies by their velocity and sends trigger and collision messages for overlapping bounds (no solver), less the layer pairs of the project's settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool queriesStartInColliders { get; set; } = true;

        /// <summary>A pair of colliders in contact since an earlier step; A has the lower instance id.</summary>
        private sealed class Contact
        {
            public Collider2D A, B;
            public Rigidbody2D BodyA, BodyB;
            public bool Trigger;
        }

        private static readonly Dictionary<(int, int), Contact> s_Contacts = new Dictionary<(int, int), Contact>();
        private static readonly int[] s_IgnoredLayers = new int[32];
        private static readonly List<Contact> s_PendingExits = new List<Contact>();
        private static int s_Sending;

        static Physics2D() => ReadSettings();

        /// <summary>
        /// The project's layer collision matrix, as the engine reads its project settings at start: Physics2DSettings.json
        /// of the data folder lists by name the layer pairs that do not meet ({ "ignoredLayerPairs": [ ["Pickup", "Body"] ] }).
        /// </summary>
        private static void ReadSettings()
        {
            string file = Path.Combine(Application.dataPath, "Physics2DSettings.json");
            if (!File.Exists(file))
                return;
            using JsonDocument settings = JsonDocument.Parse(File.ReadAllText(file));
            foreach (JsonElement pair in settings.RootElement.GetProperty("ignoredLayerPairs").EnumerateArray())
                IgnoreLayerCollision(LayerMask.NameToLayer(pair[0].GetString()), LayerMask.NameToLayer(pair[1].GetString()));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                s_IgnoredLayers[layer1] |= 1 << layer2;
                s_IgnoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                s_IgnoredLayers[layer1] &= ~(1 << layer2);
                s_IgnoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        /// <summary>Forgets contacts and the layer pairs that code set, and reads the project's settings again (Engine.Reset).</summary>
        internal static void ResetAll()
        {
            s_Contacts.Clear();
            s_PendingExits.Clear();
            s_Sending = 0;
            Array.Clear(s_IgnoredLayers, 0, s_IgnoredLayers.Length);
            ReadSettings();
        }

        /// <summary>
        /// One fixed step: every body moves (Rigidbody2D.Step), then each pair of enabled colliders on active objects whose
        /// bounds overlap, of which one has a simulated, non-static body and whose layers are not ignored, is in contact:
        /// a new pair gets Enter, a kept pair Stay, a pair no longer in contact Exit; Trigger messages when either
        /// collider is a trigger, else Collision messages.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D body in Rigidbody2D.All())
                body.Step(dt);
            var live = new List<(Collider2D collider, Bounds bounds, Rigidbody2D body)>();
            foreach (Collider2D collider in Collider2D.All())
                if (collider.isActiveAndEnabled)
                    live.Add((collider, collider.bounds, collider.attachedRigidbody));
            live.Sort((x, y) => x.collider.GetInstanceID().CompareTo(y.collider.GetInstanceID()));
            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    var (a, boundsA, bodyA) = live[i];
                    var (b, boundsB, bodyB) = live[j];
                    // Any simulated, non-static body lets the pair meet, kinematic ones included.
                    // In Unity, a kinematic body against a kinematic or static one raises
                    // collision messages only when full kinematic contacts are on, though trigger
                    // messages still fire.
                    if (!Moves(bodyA) && !Moves(bodyB) || bodyA != null && bodyA == bodyB)
                        continue;
                    if ((s_IgnoredLayers[a.gameObject.layer] & (1 << b.gameObject.layer)) != 0)
                        continue;
                    if (boundsA.min.x < boundsB.max.x && boundsB.min.x < boundsA.max.x && boundsA.min.y < boundsB.max.y && boundsB.min.y < boundsA.max.y)
                        now[(a.GetInstanceID(), b.GetInstanceID())] = new Contact { A = a, B = b, BodyA = bodyA, BodyB = bodyB, Trigger = a.isTrigger || b.isTrigger };
                }
            }
            foreach (var pair in new List<KeyValuePair<(int, int), Contact>>(s_Contacts))
            {
                if (!now.TryGetValue(pair.Key, out Contact kept) || kept.Trigger != pair.Value.Trigger)
                    End(pair.Key);
            }
            foreach (var pair in now)
            {
                Contact contact = pair.Value;
                if (!contact.A.isActiveAndEnabled || !contact.B.isActiveAndEnabled)
                    continue;
                bool entered = !s_Contacts.ContainsKey(pair.Key);
                if (entered)
                    s_Contacts[pair.Key] = contact;
                Send(s_Contacts[pair.Key], entered ? "Enter" : "Stay");
            }
        }

        /// <summary>Sends Exit for the contacts of colliders that were disabled, deactivated or destroyed.</summary>
        internal static void DropDisabled()
        {
            foreach (var pair in new List<KeyValuePair<(int, int), Contact>>(s_Contacts))
            {
                if (!pair.Value.A.isActiveAndEnabled || !pair.Value.B.isActiveAndEnabled)
                    End(pair.Key);
            }
        }

        private static bool Moves(Rigidbody2D body) => body != null && body.simulated && body.bodyType != RigidbodyType2D.Static;

        /// <summary>Ends a contact with Exit; one ended by a script while a message is out (a bullet that hides itself on its
        /// Enter) gets its Exit once both sides have that message.</summary>
        private static void End((int, int) key)
        {
            if (!s_Contacts.Remove(key, out Contact contact))
                return;
            if (s_Sending > 0)
                s_PendingExits.Add(contact);
            else
                Send(contact, "Exit");
        }

        private static void Send(Contact contact, string phase)
        {
            string message = (contact.Trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            s_Sending++;
            try
            {
                Deliver(contact.A, contact.BodyA, contact.B, contact.BodyB, message, contact.Trigger);
                Deliver(contact.B, contact.BodyB, contact.A, contact.BodyA, message, contact.Trigger);
            }
            finally
            {
                s_Sending--;
            }
            while (s_Sending == 0 && s_PendingExits.Count > 0)
            {
                Contact ended = s_PendingExits[0];
                s_PendingExits.RemoveAt(0);
                Send(ended, "Exit");
            }
        }

        /// <summary>The message goes to the scripts of the collider's object and of its body's object, while they are active.</summary>
        private static void Deliver(Collider2D self, Rigidbody2D body, Collider2D other, Rigidbody2D otherBody, string message, bool trigger)
        {
            object argument = other;
            if (!trigger)
            {
                ColliderDistance2D distance = self.Distance(other);
                argument = new Collision2D
                {
                    collider = other,
                    contacts = new[] { new ContactPoint2D { point = (distance.pointA + distance.pointB) * 0.5f, normal = -distance.normal } },
                    relativeVelocity = (otherBody != null ? otherBody.velocity : Vector2.zero) - (body != null ? body.velocity : Vector2.zero),
                };
            }
            GameObject own = self.gameObject;
            if (own.IsLive)
                Engine.SendMessageTo(own, message, argument);
            if (body != null && body.gameObject != own && body.gameObject.IsLive)
                Engine.SendMessageTo(body.gameObject, message, argument);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = Cast(origin, Vector2.zero, direction, distance, ContactFilter2D.ForMask(layerMask), null);
            return hits.Length > 0 ? hits[0] : default;
        }

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Copy(Cast(origin, Vector2.zero, direction, distance, contactFilter, null), results);

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Copy(Cast(origin, Vector2.zero, direction, distance, ContactFilter2D.ForMask(layerMask), null), results);

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask);

        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Copy(Cast(origin, size, direction, distance, contactFilter, null), results);

        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, size, direction, distance, ContactFilter2D.ForMask(layerMask), null);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D collider in Colliders(ContactFilter2D.ForMask(layerMask), null))
                if (collider.OverlapPoint(point))
                    return collider;
            return null;
        }

        public static int OverlapPoint(Vector2 point, ContactFilter2D contactFilter, Collider2D[] results) =>
            Overlap(contactFilter, null, results, c => c.OverlapPoint(point));

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Overlap(ContactFilter2D.ForMask(layerMask), null, results, c =>
            {
                Bounds b = c.bounds;
                Vector2 closest = new Vector2(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y));
                return (closest - point).sqrMagnitude <= radius * radius;
            });

        /// <summary>
        /// The angle is not read here either, so the box stays axis-aligned, whereas Unity rotates
        /// it by that many degrees.
        /// </summary>
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results) =>
            Overlap(contactFilter, null, results, c => Intersects(c.bounds, point, size * 0.5f));

        internal static bool Intersects(Bounds b, Vector2 center, Vector2 extents) =>
            b.min.x <= center.x + extents.x && b.max.x >= center.x - extents.x &&
            b.min.y <= center.y + extents.y && b.max.y >= center.y - extents.y;

        /// <summary>The enabled colliders on active objects that the filter lets through, less one.</summary>
        internal static IEnumerable<Collider2D> Colliders(ContactFilter2D filter, Collider2D except)
        {
            foreach (Collider2D collider in Collider2D.All())
            {
                if (collider != except && collider.isActiveAndEnabled && filter.Matches(collider))
                    yield return collider;
            }
        }

        internal static int Overlap(ContactFilter2D filter, Collider2D except, Collider2D[] results, Func<Collider2D, bool> test)
        {
            int count = 0;
            foreach (Collider2D collider in Colliders(filter, except))
            {
                if (count >= results.Length)
                    break;
                if (test(collider))
                    results[count++] = collider;
            }
            return count;
        }

        /// <summary>
        /// Sweeps a box of the given size (a point when zero) along the direction and returns the
        /// colliders that it meets, nearest first.
        /// </summary>
        internal static RaycastHit2D[] Cast(Vector2 origin, Vector2 size, Vector2 direction, float distance, ContactFilter2D filter, Collider2D except)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            Vector2 half = size * 0.5f;
            foreach (Collider2D collider in Colliders(filter, except))
            {
                Bounds b = collider.bounds;
                Vector2 min = new Vector2(b.min.x - half.x, b.min.y - half.y);
                Vector2 max = new Vector2(b.max.x + half.x, b.max.y + half.y);
                if (!Enter(origin, dir, min, max, out float t, out Vector2 normal))
                    continue;
                if (t > distance)
                    continue;
                if (t <= 0f && !queriesStartInColliders)
                    continue;
                Vector2 centroid = origin + dir * t;
                hits.Add(new RaycastHit2D
                {
                    centroid = centroid,
                    point = new Vector2(Mathf.Clamp(centroid.x, b.min.x, b.max.x), Mathf.Clamp(centroid.y, b.min.y, b.max.y)),
                    normal = normal,
                    distance = t,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance,
                    collider = collider,
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>Where a ray first enters a box; 0 when it starts inside.</summary>
        private static bool Enter(Vector2 origin, Vector2 dir, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -dir;
            if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y)
                return true;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector2 nMin = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y;
                float hi = axis == 0 ? max.x : max.y;
                if (Mathf.Approximately(d, 0f))
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                Vector2 n = axis == 0 ? new Vector2(-Mathf.Sign(d), 0f) : new Vector2(0f, -Mathf.Sign(d));
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    nMin = n;
                }
                tMax = Mathf.Min(tMax, t2);
            }
            if (tMin > tMax || tMax < 0f)
                return false;
            t = tMin;
            normal = nMin;
            return true;
        }

        private static int Copy(RaycastHit2D[] hits, RaycastHit2D[] results)
        {
            int count = Mathf.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        /// <summary>
        /// Triggers are always included in this stub, whereas Unity's layer-mask queries follow
        /// Physics2D.queriesHitTriggers, which is true by default but can be turned off.
        /// </summary>
        internal static ContactFilter2D ForMask(int mask) =>
            new ContactFilter2D { useTriggers = true, useLayerMask = true, layerMask = mask };

        internal bool Matches(Collider2D collider) =>
            (useTriggers || !collider.isTrigger) &&
            (!useLayerMask || (layerMask.value & (1 << collider.gameObject.layer)) != 0);
    }

    public struct RaycastHit2D
    {
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        /// <summary>
        /// This is always the collider's transform, whereas Unity gives the transform of the
        /// attached Rigidbody2D when the collider has one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ColliderDistance2D
    {
        public Vector2 pointA { get; set; }
        public Vector2 pointB { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public bool isValid { get; set; }
    }

    /// <summary>Handed to OnCollisionEnter2D and the like: the other collider, one contact point between the bounds.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public ContactPoint2D[] contacts { get; set; } = Array.Empty<ContactPoint2D>();
        public Vector2 relativeVelocity { get; set; }
        /// <summary>
        /// This is always the collider's object, whereas in Unity gameObject and transform are
        /// those of the other Rigidbody2D when one is attached. This stub has no rigidbody or
        /// otherCollider members on Collision2D.
        /// </summary>
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }

    public enum ForceMode2D
    {
        Force,
        Impulse,
    }

    public enum RigidbodyInterpolation2D
    {
        None,
        Interpolate,
        Extrapolate,
    }

    public class PhysicsMaterial2D : Object
    {
    }
}
