/*
 * Fills the emitter's Offsets with points on a sphere of radius Radius, spaced about Spacing apart
 * along the surface, ring by ring from the lower pole, until BulletCount points exist.
 */
using Geometry;
using KVLib;
using UnityEngine;

namespace Rebellion.Danmaku
{
    public class CircleEmitter : BulletEmitter
    {
        private float m_Radius;
        private float m_Spacing;

        public CircleEmitter(DanmakuCmp danmakuCmp, KeyValue keyValue) : base(danmakuCmp, keyValue)
        {
            m_Radius = keyValue["Radius"].GetFloat();
            BulletCount = keyValue["BulletCount"].GetInt();
            m_Spacing = keyValue["Spacing"].GetFloat();
        }

        public override void Initialize(Transform transform)
        {
            base.Initialize(transform);

            Offsets.Clear();

            const float PI2 = 2.0f * Mathf.PI;
            float halfPI = 0.5f * Mathf.PI;

            // Latitude step in radians is arc length over radius: Radius 2 and Spacing 0.5 give
            // 0.25.
            float angle = m_Spacing / m_Radius;

            // The y and z components are divided by the camera matrix scale; x is left unscaled.
            float camerScale = 1.0f / CameraController.Instance.GetCameraMatrixScale();

            for (float i = -halfPI; GeometryUtil.LessThan(i, halfPI); i += angle)
            {
                float y = m_Radius * Mathf.Sin(i);

                // At a pole the ring shrinks to one point, so one bullet goes there; reaching
                // BulletCount at this point leaves the outer loop.
                if (GeometryUtil.ApproximatelyEqual(y, m_Radius) || GeometryUtil.ApproximatelyEqual(y, -m_Radius))
                {
                    Offsets.Add(new Vector3(0.0f, y * camerScale, 0.0f));

                    if (Offsets.Count >= BulletCount) break;
                }
                else
                {
                    float radius = Mathf.Sqrt(m_Radius * m_Radius - y * y);
                    // The longitude step keeps the same arc spacing on this smaller ring, so rings
                    // near the poles hold fewer bullets; the return ends Initialize once the count
                    // is reached.
                    float frag = m_Spacing / radius;

                    for (float j = 0.0f; GeometryUtil.LessThan(j, PI2); j += frag)
                    {
                        Offsets.Add(new Vector3(Mathf.Cos(j) * radius, y * camerScale, Mathf.Sin(j) * radius * camerScale));

                        if (Offsets.Count >= BulletCount) return;
                    }
                }
            }
        }
    }
}
