/*
 * Makes a list of transforms trail behind this object like a chain. Each frame, after normal
 * updates, the first link is pulled toward this transform and each later link toward the link
 * before it, so after the pass no gap is wider than Distance. Sort resets the chain into a
 * straight line with exactly Distance between links along one axis.
 */
using UnityEngine;

namespace Rebellion
{
    public class ChainFollow : MonoBehaviour
    {
        [Header("跟随距离"), Range(0, 100)]
        public float Distance = 1;

        public Transform[] Chain;

        public float Angle = 360;

        /// <summary>
        /// The pass runs front to back, so each link follows a predecessor that has already moved
        /// this frame. Chain needs at least one element or Chain[0] throws.
        /// </summary>
        void LateUpdate()
        {
            Follow(Chain[0], transform);

            for (int i = 1, imax = Chain.Length; i < imax; i++)
            {
                Follow(Chain[i], Chain[i - 1]);
            }
        }

        void Follow(Transform tranA, Transform tranB)
        {
            var direction = tranB.position - tranA.position;
            // Squared lengths are compared so no square root is needed. Shorter gaps leave the
            // link where it is, so the chain can bunch up but not stretch. Example: Distance 1,
            // link at (0,0), leader at (3,0) moves the link to (2,0).
            if (direction.sqrMagnitude > Distance * Distance)
            {
                tranA.position = tranB.position - direction.normalized * Distance;
            }
        }

        /// <summary>
        /// Dimension 0 lays links out along -x, 1 along -y and 2 along +z from this transform. Any
        /// other value leaves every link unmoved.
        /// </summary>
        public void Sort(int dimenssion)
        {
            Vector3 pos;
            switch (dimenssion)
            {
                case 0:
                    pos = transform.position;
                    pos.x -= Distance;
                    Chain[0].position = pos;
                    for (int i = 1, imax = Chain.Length; i < imax; i++)
                    {
                        pos = Chain[i - 1].position;
                        pos.x -= Distance;
                        Chain[i].position = pos;
                    }
                    break;
                case 1:
                    pos = transform.position;
                    pos.y -= Distance;
                    Chain[0].position = pos;
                    for (int i = 1, imax = Chain.Length; i < imax; i++)
                    {
                        pos = Chain[i - 1].position;
                        pos.y -= Distance;
                        Chain[i].position = pos;
                    }
                    break;
                case 2:
                    pos = transform.position;
                    pos.z += Distance;
                    Chain[0].position = pos;
                    for (int i = 1, imax = Chain.Length; i < imax; i++)
                    {
                        pos = Chain[i - 1].position;
                        pos.z += Distance;
                        Chain[i].position = pos;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
