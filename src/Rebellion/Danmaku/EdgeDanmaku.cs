/*
 * Places bullets at a fixed spacing along a polyline read from config, optionally closed back to
 * its first point. Also defines a launch effect that sends bullets outward from the pattern
 * center. EdgeDanmaku builds Offsets in Initialize, and ExpandEffect runs when a bullet is
 * launched.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using KVLib;
using UnityEngine;

namespace Rebellion.Danmaku
{
    /// <summary>
    /// 弹幕生成状态：自定义布点
    /// </summary>
    public class EdgeDanmaku : BulletEmitter
    {
        private float _spacing;
        private bool _isLoop;
        private List<Vector2> _points = new List<Vector2>();

        public EdgeDanmaku(DanmakuCmp emitter,KeyValue kv) : base(emitter, kv)
        {
            _spacing = kv["Spacing"].GetFloat();
            if (kv["Points"] is { } pointsKV)
            {
                // Each bracketed pair is one vertex, in order, for example "[0,0][2,0][2,2]".
                foreach (Match match in Regex.Matches(pointsKV.Value, @"\[(.+?)\]"))
                {
                    var strs = match.Groups[1].Value.Split(',');
                    _points.Add(new Vector2(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture)));
                }
            }
            if (kv["Loop"] is { } loopKV)
            {
                _isLoop = loopKV.GetBool();
            }
        }

        public override void Initialize(Transform tsf)
        {
            base.Initialize(tsf);
            float remainD = 0f;
            for (int i = 1; i < _points.Count; i++)
            {
                var sub = _points[i] - _points[i - 1];
                var distance = sub.magnitude;
                var dir = sub / distance;
                // remainD carries over the leftover distance from the previous segment, so spacing
                // stays even across corners. With spacing 1, a first segment of length 2.5 gets 3
                // bullets at 0, 1 and 2. remainD then becomes 3 - 2.5 = 0.5, so the next segment
                // starts 0.5 in.
                var enableNum = (int)((distance - remainD) / _spacing) + 1;
                for (int j = 0; j < enableNum; j++)
                {
                    Offsets.Add(_points[i - 1] + dir * (remainD + _spacing * j));
                }
                remainD = enableNum * _spacing - distance + remainD;
            }

            // The closing segment uses the same rule from the last vertex back to the first,
            // continuing with the remainder left by the final segment.
            if (_isLoop)
            {
                int last = _points.Count - 1;
                var sub = _points[0] - _points[last];
                var distance = sub.magnitude;
                var dir = sub / distance;
                var enableNum = (int)((distance - remainD) / _spacing) + 1;
                for (int j = 0; j < enableNum; j++)
                {
                    Offsets.Add(_points[last] + dir * (remainD + _spacing * j));
                }
            }
        }
    }

    /// <summary>
    /// 弹幕，飞行方向：扩散状态
    /// </summary>
    public class ExpandEffect : BulletEffect
    {
        public ExpandEffect(KeyValue kv) : base(kv)
        {

        }

        protected override void ApplyEffect(Vector2 center, Vector2 direct, BulletCmp bullet)
        {
            ExpandedMove expandedMove = bullet.GetComponent<BaseMove>() as ExpandedMove;
            // The direction runs from the pattern center to the bullet's current position.
            Vector2 expandDir = (Vector2)bullet.transform.position - center;
            bullet.StartMoveBullet(expandDir);
            // The expand center is set only when the bullet's mover is an ExpandedMove. Any other
            // mover just gets the outward direction.
            if (expandedMove)
            {
                expandedMove.SetExpandCenter(center);
            }
        }
    }
}
