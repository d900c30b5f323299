/*
 * Launches a spawned bullet by calling a subclass's ApplyEffect, either at once or after a
 * configured delay. The constructor reads the optional EnableDirect and Delay entries. When they
 * are absent, they stay false and 0, and the effect runs immediately.
 */
using System.Collections;
using KVLib;
using UnityEngine;

namespace Rebellion.Danmaku
{
    /// <summary>
    /// 弹幕投射状态基类
    /// </summary>
    public abstract class BulletEffect
    {
        public BulletEffect(KeyValue kv)
        {
            if (kv["EnableDirect"] is { } enableDirectKV)
            {
                enableDirect = enableDirectKV.GetBool();
            }
            if (kv["Delay"] is {} delayKV)
            {
                delay = delayKV.GetFloat();
            }
        }
        
        /// <summary>
        /// 弹幕轨迹函数
        /// </summary>
        /// <param name="center">弹幕中心点</param>
        /// <param name="direct">自机方向</param>
        /// <param name="bullet">弹幕对象</param>
        protected abstract void ApplyEffect(Vector2 center, Vector2 direct, BulletCmp bullet);

        /// <summary>
        /// 弹幕投射方向是否指向自机
        /// </summary>
        protected bool enableDirect;
        /// <summary>
        /// 弹幕开始投射的延迟时间
        /// </summary>
        protected float delay;

        /// <summary>
        /// 外部入口调用
        /// </summary>
        /// <param name="center">弹幕中心点</param>
        /// <param name="direct">弹幕飞出方向</param>
        /// <param name="bullet">弹幕</param>
        public void Execute(Vector2 center, Vector2 direct, BulletCmp bullet)
        {
            // A Delay of 0 or less takes the immediate branch below.
            if (delay > 0)
            {
                // The delay runs as a coroutine on the bullet itself. Unity can only start a
                // coroutine on an active, enabled component, so an inactive bullet gets no effect
                // at all.
                if(bullet.isActiveAndEnabled){
                    // The lambda captures center and direct as they are passed here, so the
                    // delayed launch uses the values from this call.
                    bullet.StartCoroutine(EnableMove(delay, () => ApplyEffect(center, direct, bullet)));
                }
            }
            else
            {
                ApplyEffect(center, direct, bullet);
            }
        }

        IEnumerator EnableMove(float delay, System.Action callback)
        {
            // WaitForSeconds counts scaled game time.
            yield return new WaitForSeconds(delay);
            callback.Invoke();
        }
    }
}
