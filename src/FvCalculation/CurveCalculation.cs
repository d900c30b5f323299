using System;
using System.Collections.Generic;
using B83.ExpressionParser;
using UnityEngine;

namespace FvCalculation
{
    /// <summary>
    /// Samples a curve y = f(x) written as an expression in x (FormulaDanmaku's "Exp") into points.
    /// </summary>
    public class CurveCalculation
    {
        /// <summary>
        /// The points of the last LambdaExpression call.
        /// </summary>
        public readonly List<Vector3> res = new List<Vector3>();

        private bool _succeeded;

        /// <summary>
        /// Takes count samples at x = domainMin + i * (domainMax - domainMin) / count, so the domain
        /// end is not sampled, and keeps those whose y lies in [codomainMin, codomainMax], each at
        /// (x, y) * spacing. An expression that does not parse gives no points and a failed result.
        /// </summary>
        public CurveCalculation LambdaExpression(string expression, float domainMin, float domainMax,
            float codomainMin, float codomainMax, float spacing, int count)
        {
            res.Clear();
            ParsedExpression curve;
            try
            {
                curve = new ExpressionEvaluator().Parse(expression);
            }
            catch (Exception ex)
            {
                Debug.LogError("CurveCalculation: " + ex.Message);
                _succeeded = false;
                return this;
            }

            ExpressionMember x;
            curve.MemberMap.TryGetValue("x", out x);
            for (int i = 0; i < count; i++)
            {
                float rawx = domainMin + i * (domainMax - domainMin) / count;
                if (x != null)
                {
                    x.value = rawx;
                }
                float rawy = (float)curve.Value;
                if (rawy >= codomainMin && rawy <= codomainMax)
                {
                    res.Add(new Vector3(rawx, rawy) * spacing);
                }
            }
            _succeeded = true;
            return this;
        }

        /// <summary>
        /// Hands the result of the last calculation, true when it succeeded, to onComplete.
        /// </summary>
        public void Complete(Action<bool> onComplete)
        {
            onComplete(_succeeded);
        }
    }
}
