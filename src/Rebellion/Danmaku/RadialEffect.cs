/*
 * Three launch effects that choose a bullet's flight when BulletEffect runs them: away from the
 * pattern center, in a random direction with optional random speed, or along a straight ray.
 */
using KVLib;
using UnityEngine;


namespace Rebellion.Danmaku
{
    /// <summary>
    /// 弹幕投射方向：径向状态
    /// </summary>
    public class RadialEffect : BulletEffect
    {
        public RadialEffect(KeyValue kv) : base(kv)
        {

        }

        protected override void ApplyEffect(Vector2 center, Vector2 direct, BulletCmp bullet)
        {
            // The direction runs from the pattern center to the bullet's current position, so
            // bullets laid out around the center fly outward.
            Vector2 dir = (Vector2)bullet.transform.position - center;
            bullet.StartMoveBullet(dir);
        }
    }

    /// <summary>
    /// 弹幕投射方向：随机状态
    /// </summary>
    public class RandomEffect : BulletEffect
    {
        private bool _isRandomSpeed;
        /// <summary>
        /// Random direction is on by default and random speed is off, unless the config sets
        /// RandDirect or RandSpeed.
        /// </summary>
        private bool _randomDirect = true;

        public RandomEffect(KeyValue kv) : base(kv)
        {
            if (kv["RandDirect"] is { } randDirectKV)
            {
                _randomDirect = randDirectKV.GetBool();
            }
            if (kv["RandSpeed"] is { } randSpeedKV)
            {
                _isRandomSpeed = randSpeedKV.GetBool();
            }
        }

        protected override void ApplyEffect(Vector2 center, Vector2 direct, BulletCmp bullet)
        {
            Vector2 dir;
            if (_randomDirect)
            {
                // A uniform angle in 0..2π becomes a unit vector. Without random direction, the
                // radial direction below is used instead.
                var radDir = Random.Range(0f, Mathf.PI * 2);
                dir = new Vector2(Mathf.Cos(radDir), Mathf.Sin(radDir));
            }
            else
            {
                dir = (Vector2)bullet.transform.position - center;
            }
            float speed;
            if (_isRandomSpeed)
            {
                // Speed is drawn between half and all of the configured speed, for example 4..8
                // for a Speed of 8.
                speed = Random.Range(bullet.Data.Speed / 2, bullet.Data.Speed);
            }
            else
            {
                speed = bullet.Data.Speed;
            }
            // Unlike the other effects, this one calls the mover, the lifetime setup and the life
            // start directly, passing the chosen speed.
            bullet.GetComponent<BaseMove>().Move(dir, speed);
            bullet.InitLifeTime();
            bullet.StartLife();
        }
    }

    /// <summary>
    /// 弹幕投射方向：平行投射
    /// </summary>
    public class RayEffect : BulletEffect
    {
        public RayEffect(KeyValue kv) : base(kv)
        {

        }

        protected override void ApplyEffect(Vector2 center, Vector2 direct, BulletCmp bullet)
        {
            // With EnableDirect, the bullet follows the aim direction given to Execute. Otherwise
            // it flies along its own local x axis, the way its rotation faces.
            var dir = enableDirect ? direct : (Vector2)bullet.transform.right;
            bullet.StartMoveBullet(dir);
        }
    }
}
