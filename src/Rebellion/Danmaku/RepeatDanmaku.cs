/*
 * Pattern that fires one child pattern several times. The constructor keeps the first child entry
 * the factory can build, and initialization, aiming, stopping and rotation flags are forwarded to
 * that child. EmitOnce fires all repetitions at once, while EmitRoutine spaces them by the
 * inherited interval in seconds.
 */
using UnityEngine;
using KVLib;
using System;
using System.Collections;

namespace Rebellion.Danmaku
{
    /// <summary>
    /// 弹幕：重发
    /// </summary>
    public class RepeatDanmaku : DanmakuPattern
    {
        DanmakuPattern _danmaku;
        /// <summary>
        /// Defaults to a single firing when Count is absent.
        /// </summary>
        private int _count = 1;

        public RepeatDanmaku(DanmakuCmp emitter, KeyValue kv) : base(emitter, kv)
        {
            if (kv["Count"] is { } countKV)
            {
                _count = countKV.GetInt();
            }

            // 防止kv的内容由几项，这里只实现第一项
            foreach (KeyValue item in kv.Children)
            {
                var dim = DanmakuFactory.CreateDanmaku(emitter, item);
                if (dim != null)
                {
                    _danmaku = dim;
                    break;
                }
            }
        }

        public override void Initialize(Transform tsf)
        {
            // Only the child is initialized with the center.
            _danmaku.Initialize(tsf);
        }

        public override void SetAimDirection(Vector2 dir)
        {
            _danmaku.SetAimDirection(dir);
        }

        public override void StopEmitting()
        {
            base.StopEmitting();
            // Stops this wrapper's own emission first, then the child's.
            _danmaku.StopEmitting();
        }

        protected override void EmitOnce()
        {
            for (int i = 0; i < _count; i++)
            {
                _danmaku.StartEmitting();
            }
        }

        protected override IEnumerator EmitRoutine(Action callback)
        {
            float wait = 0;
            int index = 0;
            wait = 0;
            // The first firing happens immediately, so index counts the firings already made.
            _danmaku.StartEmitting();
            index = 1;
            while (true)
            {
                yield return new WaitForFixedUpdate();
                wait += Time.fixedDeltaTime;
                if (wait >= interval)
                {
                    // Catches up when several intervals pass within one step. With interval 0.1
                    // and wait 0.25, two firings happen now and 0.05 carries over. Any surplus
                    // beyond _count is cut from increase.
                    int increase = (int)(wait / interval);
                    index += increase; // 提前发弹幕，弥补落后的时间
                    if (index > _count)
                    {
                        increase -= index - _count;
                    }
                    for (int i = 0; i < increase; i++)
                    {
                        _danmaku.StartEmitting();
                    }
                    wait -= increase * interval;
                }
                // The loop ends once index reaches _count. With the default of 1, this happens
                // after the first fixed step, and callback then runs.
                if (index >= _count)
                {
                    break;
                }
            }
            callback();
        }

        public override void ApplyFlag(BulletEmitter.BulletRotation dir)
        {
            _danmaku.ApplyFlag(dir);
        }
    }
}
