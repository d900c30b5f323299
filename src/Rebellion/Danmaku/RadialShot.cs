/*
 * Sends each bullet perpendicular to its offset from the shot position.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.Danmaku
{
    public class RadialShot : BulletEffect
    {
        readonly Quaternion m_Quaternion = Quaternion.Euler(0.0f, 0.0f, 90.0f);

        public RadialShot(KeyValue keyValue) : base(keyValue)
        {
        }

        protected override void ApplyEffect(Vector2 shotPosition, Vector2 worldDirection, BulletCmp bullet)
        {
            var origin = (Vector2)bullet.transform.position - shotPosition;
            // Rotates the offset 90 degrees counterclockwise about z: a bullet at (1, 0) from the
            // shot gets direction (0, 1). Length is not normalized here.
            var rayDir = m_Quaternion * origin;
            bullet.StartMoveBullet(rayDir);
        }
    }
}
