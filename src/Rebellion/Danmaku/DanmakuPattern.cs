/*
 * Runs a bullet-emitting pattern for the owning DanmakuCmp, either as a single burst or as
 * repeated runs of EmitRoutine driven by CoroutineRunner instances. The constructor copies the
 * owner's Unit and Team and reads an optional Interval from config. StartEmitting picks the mode
 * from that interval. StopEmitting halts every runner still tracked. Subclasses supply the
 * emission itself plus aiming, rotation flags and setup through Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.Danmaku
{
    public abstract class DanmakuPattern
    {
        protected DanmakuCmp owner;
        protected Unit2 unit;
        protected UnitKind team;
        protected float interval;
        /// <summary>
        /// Created on the first timed start; each entry is removed again by the callback handed to
        /// StartRoutine.
        /// </summary>
        protected List<CoroutineRunner> timers;

        public DanmakuPattern(DanmakuCmp danmaku, KVLib.KeyValue config)
        {
            this.owner = danmaku;
            this.unit = danmaku.Unit;
            this.team = danmaku.Team;
            // Without an Interval key the field keeps its default of zero, so StartEmitting fires
            // a single EmitOnce instead of starting a runner.
            KVLib.KeyValue intervalValue = config["Interval"];
            if (intervalValue != null)
            {
                interval = intervalValue.GetFloat();
            }
        }

        public void StartEmitting()
        {
            if (Mathf.Approximately(interval, 0))
            {
                EmitOnce();
                return;
            }
            if (timers == null)
            {
                timers = new List<CoroutineRunner>();
            }
            var timer = new CoroutineRunner();
            // The removal lambda captures this particular runner, so overlapping starts each
            // remove only their own entry.
            timer.StartRoutine(owner, EmitRoutine, () => timers.Remove(timer));
            timers.Add(timer);
        }

        public abstract void Initialize(Transform root);
        protected abstract void EmitOnce();

        protected abstract IEnumerator EmitRoutine(Action onComplete);

        public abstract void SetAimDirection(Vector2 direction);

        public abstract void ApplyFlag(BulletEmitter.BulletRotation rotation);

        public virtual void StopEmitting()
        {
            if (timers != null)
            {
                // Walking from the end keeps the remaining indices valid should stopping a runner
                // remove it from the list during the loop.
                for (var i = timers.Count - 1; i > -1; i--)
                {
                    timers[i].StopRoutine();
                }
                timers.Clear();
            }
        }
    }
}
