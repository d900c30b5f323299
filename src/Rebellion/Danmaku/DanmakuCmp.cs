/*
 * MonoBehaviour that owns a unit's bullet patterns. Init looks up each configured pattern by name,
 * builds it through DanmakuFactory and initializes it at its own center transform. The Play, Stop
 * and direction methods then address the built patterns by index. Rotation requests from a
 * ModelCmp on the same object and the unit's death act on that same list. DanmakuFactory maps
 * config keys to pattern classes and Name values to launch-effect classes.
 */
using System;
using System.Collections.Generic;
using KVLib;
using UnityEngine;


namespace Rebellion.Danmaku
{
    /// <summary>
    /// 弹幕：可指定中心点弹幕
    /// </summary>
    public class DanmakuCmp : MonoBehaviour, IInitializable, IBulletEvents
    {
        public List<DanmakuConfig> Danmakus;
        public Unit2 Unit;
        public UnitKind Team;
        /// <summary>
        /// 初始化弹幕发射
        /// </summary>
        private List<DanmakuPattern> _danmakuCmps = new List<DanmakuPattern>();
        // 是否初始激活弹幕
        public bool StartAtInit;
        
        private void Start()
        {
            ModelCmp mc = GetComponent<ModelCmp>();
            if (mc)
            {
                // Each model rotation re-aims every pattern. A rotation arriving before Init finds
                // the list empty and does nothing.
                mc.RotateRequested += ChangeDirect;
            }
        }

        private void ChangeDirect(Vector2 direct)
        {
            for (int i = 0; i < _danmakuCmps.Count; i++)
            {
                // The direction is normalized, so patterns get a unit vector whatever the length
                // of the incoming direction.
                _danmakuCmps[i].SetAimDirection(direct.normalized);
            }
        }


        public void Init(Unit2 unit)
        {
            this.Unit = unit;
            foreach (var danmakuCmp in Danmakus)
            {
                KeyValue kv = ConfigManager.Instance.GetDanmakuData(danmakuCmp.DanmakuName);
                // Only the first child of the looked-up entry is used as the pattern's root.
                // Entries with no data or no children are skipped.
                if (kv != null && kv.HasChildren)
                {
                    var kvs = kv.Children as List<KeyValue>;
                    var cmp = DanmakuFactory.CreateDanmaku(this, kvs[0]);
                    // An unknown pattern key makes the factory return null, and that entry is
                    // dropped.
                    if (cmp == null) continue;
                    cmp.Initialize(danmakuCmp.Center);
                    _danmakuCmps.Add(cmp);
                }
            }

            if (StartAtInit)
            {
                // Only the first built pattern starts automatically.
                Play(0);
            }
        }

        public void SetDirect(int idx, Vector2 direct)
        {
            // idx must lie within the built list, or List indexing throws
            // ArgumentOutOfRangeException; the same holds for the methods below.
            _danmakuCmps[idx].SetAimDirection(direct.normalized);
        }

        public void SetBulletRotation(int idx, BulletEmitter.BulletRotation dir)
        {
            _danmakuCmps[idx].ApplyFlag(dir);
        }

        public void Play(int idx)
        {
            _danmakuCmps[idx].StartEmitting();
        }

        public void Stop(int idx)
        {
            _danmakuCmps[idx].StopEmitting();
        }

        public void PlayAll()
        {
            foreach (var item in _danmakuCmps)
            {
                item.StartEmitting();
            }
        }

        public void StopAll()
        {
            foreach (var item in _danmakuCmps)
            {
                item.StopEmitting();
            }
        }

        public void OnDead(Unit2 self, Unit2 other)
        {
            StopAll();
        }
    }

    /// <summary>
    /// 自定义弹幕状态工厂
    /// </summary>
    public static class DanmakuFactory
    {
        /// <summary>
        /// 装配弹幕动作
        /// </summary>
        public static DanmakuPattern CreateDanmaku(DanmakuCmp danmakuCmp, KeyValue kv)
        {
            // The config key picks the class. An unrecognised key returns null, which both
            // DanmakuCmp.Init and RepeatDanmaku skip.
            switch (kv.Key)
            {
                case "Sequence":
                    return new CompositeEmitter(danmakuCmp, kv);
                case "Repeat":
                    return new RepeatDanmaku(danmakuCmp, kv);
                case "Circle":
                    return new CircleDanmaku(danmakuCmp, kv);
                case "Sphere":
                    return new CircleEmitter(danmakuCmp, kv);
                case "Edge":
                    return new EdgeDanmaku(danmakuCmp, kv);
                case "Function":
                    return new FunctionDanmaku(danmakuCmp, kv);
                case "CompFunc":
                    return new FormulaDanmaku(danmakuCmp, kv);
                case "Word":
                    return new TextEmitter(danmakuCmp, kv);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 装配弹幕投射方向
        /// </summary>
        public static BulletEffect CreateBulletEffect(KeyValue kv)
        {
            // Effects are chosen by the value of their Name child, not by their key. An unknown
            // name returns null.
            switch (kv["Name"].Value)
            {
                case "Radial":
                    return new RadialEffect(kv);
                case "Random":
                    return new RandomEffect(kv);
                case "Tangent":
                    return new RadialShot(kv);
                case "Expand":
                    return new ExpandEffect(kv);
                case "Ray":
                    return new RayEffect(kv);
                case "Static":
                    return new StillShot(kv);
                default:
                    return null;
            }
        }
    }
}
