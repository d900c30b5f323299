/*
 * Two bullet emitters that fill the inherited Offsets list with bullet positions relative to the
 * emitter. One spaces bullets at a fixed angular step on a circle. The other samples a curve given
 * as an expression string over a configured domain and codomain. Both read their settings in the
 * constructor and rebuild Offsets in Initialize after the base setup.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using KVLib;

namespace Rebellion.Danmaku
{
    /// <summary>
    /// 弹幕生成状态：圆弯曲状态
    /// </summary>
    public class CircleDanmaku : BulletEmitter
    {
        private float _radius;
        private float _angle;

        public CircleDanmaku(DanmakuCmp emitter, KeyValue kv) : base(emitter, kv)
        {
            _radius = kv["Radius"].GetFloat();
            _angle = kv["Angle"].GetFloat();
        }

        public override void Initialize(Transform tsf)
        {
            base.Initialize(tsf);
            Offsets.Clear();
            float radIncrease = 0f;
            // Angle is in degrees and is the step between neighbours, starting from the +x axis.
            // For example, BulletCount 4, Angle 90 and Radius 2 give (2,0), (0,2), (-2,0), (0,-2).
            // A step of 360/BulletCount closes the ring, and a smaller step makes an arc.
            float increase = _angle * Mathf.Deg2Rad;
            for (int i = 0; i < BulletCount; i++)
            {
                var dir = new Vector2(Mathf.Cos(radIncrease), Mathf.Sin(radIncrease));
                Offsets.Add(dir * _radius);
                radIncrease += increase;
            }
        }
    }

    /// <summary>
    /// 弹幕生成状态：复合功能分布状态
    /// </summary>
    public class FormulaDanmaku : BulletEmitter
    {
        private string _expString;
        private float _spacing;
        /// <summary>
        /// Defaults to 0.1, which yields 10 samples in Initialize.
        /// </summary>
        private float _precision = 0.1f;

        private readonly float[] _defaultDomain = new float[] { 0f, 1f };
        private readonly float[] _defaultCodomain = new float[] { -1f, 1f };

        public FormulaDanmaku(DanmakuCmp emitter, KeyValue kv) : base(emitter, kv)
        {
            _expString = kv["Exp"].Value;
            _spacing = kv["Spacing"].GetFloat();
            if (kv["Precision"] is { } precisionKV)
            {
                _precision = precisionKV.GetFloat();
            }
            if (kv["Domain"] is { } domainKV)
            {
                // Only the first bracketed pair is used, so "[0,2]" sets the domain to 0..2.
                // Values are parsed with the invariant culture, so a dot is the decimal separator.
                foreach (Match itemDomainKV in Regex.Matches(domainKV.Value, @"\[(.+?)\]"))
                {
                    var strs = itemDomainKV.Groups[1].Value.Split(',');
                    _defaultDomain[0] = float.Parse(strs[0], CultureInfo.InvariantCulture);
                    _defaultDomain[1] = float.Parse(strs[1], CultureInfo.InvariantCulture);
                    break;
                }
            }
            // Same format as Domain, giving the y range passed to the curve calculation.
            if (kv["Codomain"] is { } codomainKV)
            {
                foreach (Match itemCodomainKV in Regex.Matches(codomainKV.Value, @"\[(.+?)\]"))
                {
                    var strs = itemCodomainKV.Groups[1].Value.Split(',');
                    _defaultCodomain[0] = float.Parse(strs[0], CultureInfo.InvariantCulture);
                    _defaultCodomain[1] = float.Parse(strs[1], CultureInfo.InvariantCulture);
                    break;
                }
            }
        }

        public override void Initialize(Transform tsf)
        {
            base.Initialize(tsf);
            Offsets.Clear();
            var func = new FvCalculation.CurveCalculation();

            // The sample count is the rounded inverse of Precision: 0.1 gives 10, and 0.3 gives
            // round(3.33) = 3.
            int sampleCount = Mathf.RoundToInt(1 / _precision);
            func.LambdaExpression(_expString,
                    _defaultDomain[0], _defaultDomain[1],
                    _defaultCodomain[0], _defaultCodomain[1],
                    _spacing, sampleCount)
                .Complete(res =>
                {
                    // Offsets are filled only when the calculation reports success. Otherwise the
                    // list stays empty after the Clear above.
                    if (res)
                    {
                        Offsets.AddRange(func.res);
                    }
                });
        }
    }
}
