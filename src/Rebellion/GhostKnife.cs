/*
 * Arranges child objects on a circle around this transform and spins it at RotationSpeed degrees
 * per second. Each active child is kept upright, turned toward the center, or pointed away from
 * it, depending on the three flags. The SetRadius overloads either place a supplied item list on
 * fresh points, only compute points, or rescale the existing children's local offsets. AddChild
 * and RemoveChild spread the children over recomputed points with a small random offset. The
 * shared pos list holds the last computed points, and radius holds the last applied radius.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public sealed class GhostKnife : MonoBehaviour
    {
        public float RotationSpeed = 400;
        List<Vector2> pos = new List<Vector2>();
        public bool childRandomPos = true;

        void Update()
        {
            transform.Rotate(0f, 0f, RotationSpeed * Time.deltaTime);
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    // childNotRotate takes priority. If both look flags are set, the right
                    // assignment runs last and decides the rotation.
                    if (childNotRotate)
                    {
                        child.rotation = Quaternion.identity;
                    }
                    else
                    {
                        if (childLookCenter)
                        {
                            // The child's up axis is pointed at the center.
                            child.up = transform.position - child.position;
                        }
                        if (childLookCenter2)
                        {
                            child.right = child.position - transform.position;
                        }
                    }
                }
            }
        }

        float radius;

        public void SetRadius(float radius, List<GameObject> @items, Vector2? dir = null)
        {
            // An unchanged radius returns before any placement, even when the item list is
            // different.
            if (radius == this.radius)
            {
                return;
            }
            if (@items == null)
            {
                return;
            }
            if (!dir.HasValue)
            {
                dir = Vector2.right;
            }
            this.radius = radius;
            int count = 1;
            count = @items.Count;
            // One point is computed per item, starting from dir.
            global::Utils.GeometryUtils.SpreadPointsOnCircle(transform.position, dir.Value, radius, count, pos, -1f);
            int i = 0;
            foreach (var p in pos)
            {
                var child = @items[i++];
                var _pos = p;
                if (childRandomPos)
                {
                    // Each axis gets up to ±0.3 of random offset.
                    _pos += new Vector2(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
                }
                child.transform.position = _pos;
                // The position is set in world space before parenting, and SetParent keeps that
                // world position.
                child.transform.SetParent(transform);
            }
        }

        /// <summary>
        /// This overload only records the radius and fills pos; no child is moved.
        /// </summary>
        public void SetRadius(float radius, int count, Vector2? dir = null)
        {
            if (radius == this.radius)
            {
                return;
            }
            if (!dir.HasValue)
            {
                dir = Vector2.right;
            }
            this.radius = radius;
            global::Utils.GeometryUtils.SpreadPointsOnCircle(transform.position, dir.Value, radius, count, pos, -1f);
        }

        /// <summary>
        /// Rescales each child's local offset. A child at (3,4) has r = 5, so newRadius 10 gives a
        /// rate of 2 and a new position of (6,8). Children at the origin are skipped because they
        /// have no direction.
        /// </summary>
        public void SetRadius(float newRadius)
        {
            int count = transform.childCount;
            int i = 0;
            for (int j = 0; j < count; j++)
            {
                var child = transform.GetChild(i++);
                Vector2 _p = child.localPosition;
                float r = _p.magnitude;
                if (r == 0f)
                {
                    continue;
                }
                float rate = newRadius / r;
                _p = new Vector2(_p.x * rate, _p.y * rate);
                // Assigning a Vector2 sets the local z to 0.
                child.localPosition = _p;
            }
            radius = newRadius;
        }

        public void AddChild(GameObject child)
        {
            // One more point than there are children is computed: existing children take the first
            // points with a random offset, and the new child takes the last point exactly.
            var childCount = transform.childCount + 1;
            global::Utils.GeometryUtils.SpreadPointsOnCircle(transform.position,
             Vector2.right, radius, childCount, pos, -1f);
            int i = 0;
            for (int j = 0; j < childCount - 1; j++)
            {
                var p = pos[j];
                var c = transform.GetChild(i++).gameObject;
                c.transform.position = p + new Vector2(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
            }
            child.transform.SetParent(transform);
            // The position is set in world space after parenting.
            child.transform.position = pos[childCount - 1];
        }

        public void RemoveChild(int count)
        {
            var childCount = transform.childCount;
            if (count > childCount)
            {
                Debug.LogError("count > childCount");
                return;
            }
            var resultCount = childCount - count;
            var cache = new List<GameObject>();
            for (int i = 0; i < count; i++)
            {
                // The first count children by sibling index are removed.
                var child = transform.GetChild(i).gameObject;
                child.SetActive(false);
                cache.Add(child);
            }
            for (int i = 0; i < count; i++)
            {
                var child = cache[i];
                // Destroy is deferred to the end of the frame, so detaching now ensures childCount
                // and GetChild below see only the surviving children.
                child.transform.SetParent(null);
                Destroy(child);
            }
            cache.Clear();

            // The survivors are spread over fresh points for their reduced count.
            global::Utils.GeometryUtils.SpreadPointsOnCircle(transform.position, Vector2.right, radius, resultCount, pos, -1f);

            int a = 0;
            foreach (var p in pos)
            {
                var child = transform.GetChild(a++).gameObject;
                child.transform.position = p + new Vector2(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
                // The children are already parented here, so SetParent only re-confirms the parent
                // and keeps the world position.
                child.transform.SetParent(transform);
            }
        }

        public bool childNotRotate;
        public bool childLookCenter;
        public bool childLookCenter2;
    }
}
