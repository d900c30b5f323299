/*
 * Starts each bullet in place, ignoring shot position and direction.
 */
using KVLib;
using UnityEngine;

namespace Rebellion.Danmaku
{
    public class StillShot : BulletEffect
    {
        public StillShot(KeyValue keyValue) : base(keyValue)
        {
        }

        protected override void ApplyEffect(Vector2 shotPosition, Vector2 worldDirection, BulletCmp bullet)
        {
            bullet.StartBulletWithoutMove();
        }
    }
}
