/*
 * Combines child danmaku patterns, built from the child entries of its key-value block, into one
 * pattern. Initialization, aiming, stopping and rotation flags go to every child. A single
 * emission starts all children together, while the routine starts them one after another, spaced
 * by the base interval, and calls onEnd when the sequence finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KVLib;
using UnityEngine;

namespace Rebellion.Danmaku
{
    public class CompositeEmitter : DanmakuPattern
    {
        private readonly List<DanmakuPattern> m_ShotCmpList = new List<DanmakuPattern>();

        public CompositeEmitter(DanmakuCmp danmakuCmp, KeyValue keyValue) : base(danmakuCmp, keyValue)
        {
            foreach (KeyValue item in keyValue.Children)
            {
                // Entries the factory returns null for are skipped, so the list can be shorter
                // than the number of entries.
                DanmakuPattern shot = DanmakuFactory.CreateDanmaku(danmakuCmp, item);

                if (shot != null)
                {
                    m_ShotCmpList.Add(shot);
                }
            }
        }

        public override void Initialize(Transform transform)
        {
            foreach (DanmakuPattern shotCmp in m_ShotCmpList)
            {
                shotCmp.Initialize(transform);
            }
        }

        public override void SetAimDirection(Vector2 position)
        {
            for (int i = 0; i < m_ShotCmpList.Count; i++)
            {
                m_ShotCmpList[i].SetAimDirection(position);
            }
        }

        public override void StopEmitting()
        {
            // The base stop runs first, then each child is stopped.
            base.StopEmitting();

            foreach (DanmakuPattern shotCmp in m_ShotCmpList)
            {
                shotCmp.StopEmitting();
            }
        }

        protected override void EmitOnce()
        {
            foreach (DanmakuPattern shotCmp in m_ShotCmpList)
            {
                shotCmp.StartEmitting();
            }
        }

        protected override IEnumerator EmitRoutine(Action onEnd)
        {
            // A positive interval starts children in list order; zero or negative starts them last
            // to first with -interval as spacing. Both branches index the list at once, so at
            // least one child is required.
            if (interval > 0.0f)
            {
                int i = 0;

                m_ShotCmpList[i].StartEmitting();

                float time = 0.0f;

                while (true)
                {
                    yield return new WaitForFixedUpdate();

                    time += Time.fixedDeltaTime;

                    if (time >= interval)
                    {
                        // Steps counts whole intervals passed, so several children can start in
                        // one tick: with interval 0.1 and fixedDeltaTime 0.25 the first check
                        // starts two children and keeps 0.05 for the next tick.
                        int steps = (int)(time / interval);

                        for (int j = 0; j < steps; j++)
                        {
                            i += 1;

                            if (i >= m_ShotCmpList.Count) break;

                            m_ShotCmpList[i].StartEmitting();
                        }

                        time -= steps * interval;
                    }

                    // The loop ends only when i passes the last index, so onEnd comes one interval
                    // after the last child started.
                    if (i >= m_ShotCmpList.Count) break;
                }
            }
            else
            {
                float duration = -interval;

                int i = m_ShotCmpList.Count - 1;

                m_ShotCmpList[i].StartEmitting();

                float time = 0.0f;

                while (true)
                {
                    yield return new WaitForFixedUpdate();

                    time += Time.fixedDeltaTime;

                    if (time >= duration)
                    {
                        int steps = (int)(time / duration);

                        for (int j = 0; j < steps; j++)
                        {
                            i -= 1;

                            if (i < 0) break;

                            m_ShotCmpList[i].StartEmitting();
                        }

                        time -= steps * duration;
                    }

                    // This branch ends once index 0 has been reached, with no trailing interval
                    // before onEnd.
                    if (i <= 0) break;
                }
            }

            onEnd();
        }

        public override void ApplyFlag(BulletEmitter.BulletRotation bulletRotation)
        {
            foreach (DanmakuPattern shotCmp in m_ShotCmpList)
            {
                shotCmp.ApplyFlag(bulletRotation);
            }
        }
    }
}
