/*
 * Lays bullets out along one of a few fixed curves. The constructor parses the curve name, the
 * spacing, an optional x domain and a comma-separated parameter list. Initialize clears Offsets
 * and uses reflection to call the public method whose name equals the chosen FunctionKind, so each
 * enum member needs a method of the same name. Each curve method steps x from the domain start by
 * the spacing and adds (x, y) offsets.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using KVLib;
using UnityEngine;

namespace Rebellion.Danmaku
{
    /// <summary>
    /// 弹幕生成状态：函数具现化分布
    /// </summary>
    public class FunctionDanmaku : BulletEmitter
    {
        public enum FunctionKind
        {
            Null,
            Sin,
            Cos,
            Hyperbola,
            Parabola
        }

        private FunctionKind _funcType;
        private float _spacing;
        private float[] _params;

        private readonly float[] _defaultDomain = new float[] { 0f, 1f };

        public FunctionDanmaku(DanmakuCmp emitter, KeyValue kv) : base(emitter, kv)
        {
            // Matching is exact and case-sensitive. Any other name falls back to Null.
            _funcType = ParseFunction(kv["Func"].Value);

            _spacing = kv["Spacing"].GetFloat();
            if (kv["Domain"] is { } domainKV)
            {
                foreach (Match itemDomainKV in Regex.Matches(domainKV.Value, @"\[(.+?)\]"))
                {
                    var strs = itemDomainKV.Groups[1].Value.Split(',');
                    _defaultDomain[0] = float.Parse(strs[0], CultureInfo.InvariantCulture);
                    _defaultDomain[1] = float.Parse(strs[1], CultureInfo.InvariantCulture);
                    break;
                }
            }
            if (kv["Params"] is { } paramsKV)
            {
                // Params is a plain comma list without brackets, such as "2,0.5".
                string[] tmps = paramsKV.Value.Split(',');
                _params = new float[tmps.Length];
                for (int i = 0; i < tmps.Length; i++)
                {
                    _params[i] = float.Parse(tmps[i], CultureInfo.InvariantCulture);
                }
            }
        }

        public override void Initialize(Transform tsf)
        {
            base.Initialize(tsf);
            Offsets.Clear();
            // The lookup uses the enum member's name. Renaming a curve method without renaming its
            // FunctionKind member leaves GetMethod with nothing to find.
            GetType().GetMethod(_funcType.ToString()).Invoke(this, new object[] { tsf });
        }

        public static FunctionKind ParseFunction(string value)
        {
            switch (value)
            {
                case "Sin":
                    return FunctionKind.Sin;
                case "Cos":
                    return FunctionKind.Cos;
                case "Hyperbola":
                    return FunctionKind.Hyperbola;
                case "Parabola":
                    return FunctionKind.Parabola;
                default:
                    return FunctionKind.Null;
            }
        }

        /// <summary>
        /// 计算生成数量
        /// </summary>
        public int SampleCount()
        {
            // The count is the number of spacing steps across the domain, truncated and capped by
            // BulletCount. For example, domain [0,1], spacing 0.25 and BulletCount 10 give 4
            // bullets at x = 0, 0.25, 0.5 and 0.75, so the domain end itself is not sampled.
            return (int)Mathf.Min((_defaultDomain[1] - _defaultDomain[0]) / _spacing, BulletCount);
        }

        public void Null(Transform center)
        {
            // This adds a zero offset, so the only bullet sits at the center.
            Offsets.Add(Vector2.zero);
        }

        public void Sin(Transform center)
        {
            var enableNum = SampleCount();
            // The first parameter scales x inside the sine, and the second scales the result.
            // Missing parameters default to 1.
            var args = PadParameters(2);
            for (int i = 0; i < enableNum; i++)
            {
                float rawx = _defaultDomain[0] + i * _spacing;
                float rawy = args[1] * Mathf.Sin(args[0] * rawx);
                Offsets.Add(new Vector2(rawx, rawy));
            }
        }

        public void Cos(Transform center)
        {
            var enableNum = SampleCount();
            var args = PadParameters(2);
            for (int i = 0; i < enableNum; i++)
            {
                float rawx = _defaultDomain[0] + i * _spacing;
                float rawy = args[1] * Mathf.Cos(args[0] * rawx);
                Offsets.Add(new Vector2(rawx, rawy));
            }
        }

        public void Hyperbola(Transform center)
        {
            var enableNum = SampleCount();
            var args = PadParameters(2);
            for (int i = 0; i < enableNum; i++)
            {
                float rawx = _defaultDomain[0] + i * _spacing;
                // Solves x²/a² - y²/b² = 1 for y, with a = args[0] and b = args[1]. Any x with |x|
                // < |a| gives a negative value and is skipped, and every other x adds a mirrored
                // pair. With a = b = 1, x = 2 gives y = ±1.732, while x = 0.5 adds nothing.
                float val = args[1] * args[1] * rawx * rawx / (args[0] * args[0]) - args[1] * args[1];
                if (val < 0) continue;
                float rawy = Mathf.Sqrt(val);
                Offsets.Add(new Vector2(rawx, rawy));
                Offsets.Add(new Vector2(rawx, -rawy));

            }
        }

        public void Parabola(Transform center)
        {
            var enableNum = SampleCount();
            // The three parameters are a, b and c of y = a·x² + b·x + c, in that order.
            var args = PadParameters(3);
            for (int i = 0; i < enableNum; i++)
            {
                float rawx = _defaultDomain[0] + i * _spacing;
                float rawy = args[0] * rawx * rawx + args[1] * rawx + args[2];
                Offsets.Add(new Vector2(rawx, rawy));
            }
        }

        /// <summary>
        /// 计算函数运行时的参数
        /// </summary>
        /// <param name="len"></param>
        public float[] PadParameters(int len)
        {
            float[] res = new float[len];
            int maxLen;
            // Copies up to len configured parameters and fills the rest with 1; extra parameters
            // are ignored. Params "2" with len 3 gives [2, 1, 1], and no Params gives all ones.
            if (_params == null || _params.Length < 1)
            {
                maxLen = 0;
            }
            else
            {
                maxLen = Mathf.Min(_params.Length, len);
            }
            for (int i = 0; i < maxLen; i++)
            {
                res[i] = _params[i];
            }
            for (int i = maxLen; i < len; i++)
            {
                res[i] = 1;
            }
            return res;
        }
    }
}
