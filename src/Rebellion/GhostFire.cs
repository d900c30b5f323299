/*
 * Rings five copies of the Fire template around this transform, rebuilding them only when the
 * radius changes. Update spins the ring while keeping each active child upright.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public sealed class GhostFire : BaseEffect, IFireEmitter
    {
        public GameObject Fire;
        public float RotationSpeed;

        float radius;

        List<Vector2> pos = new List<Vector2>();

        List<GameObject> copies = new List<GameObject>();

        public float SetRadius(float radius)
        {
            // An unchanged radius returns 1 without rebuilding anything.
            if (radius == this.radius)
            {
                return 1;
            }
            this.radius = radius;
            foreach (var c in copies)
            {
                Destroy(c);
            }
            copies.Clear();
            pos.Clear();
            // Five points are spread around the current world position, starting from the right.
            global::Utils.GeometryUtils.SpreadPointsOnCircle(transform.position, Vector2.right, radius, 5, pos, -1f);
            // The template is active while it is cloned so the copies start active, then it is
            // hidden again.
            Fire.SetActive(true);
            foreach (var p in pos)
            {
                var copy = Instantiate(Fire, p, Quaternion.identity);
                copy.transform.SetParent(transform);
                copies.Add(copy);
            }
            Fire.SetActive(false);
            return 1f;
        }

        void Update()
        {
            transform.Rotate(0f, 0f, RotationSpeed * Time.deltaTime);
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    // Resetting the world rotation keeps the children upright while the parent
                    // spins.
                    child.rotation = Quaternion.identity;
                }
            }
        }
    }
}
