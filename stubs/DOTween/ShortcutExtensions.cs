// Stand-in for DOTween (DG.Tweening): the DO* shortcuts that tween engine objects (transforms, colours, fades), and DOTween.To for engine values.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Two colours tweened together (start and end colours of a line).</summary>
    public struct Color2
    {
        public Color ca;
        public Color cb;

        public Color2(Color ca, Color cb)
        {
            this.ca = ca;
            this.cb = cb;
        }
    }

    public static partial class DOTween
    {
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Tweener.Create(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Tweener.Create(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Tweener.Create(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);
        }

        internal static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return To(() => getter().a, a =>
            {
                Color c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration);
        }

        internal static T Targeting<T>(this T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }

        /// <summary>Turns from one set of Euler angles to another; Fast takes the shorter way round each axis.</summary>
        internal static Tweener ToEuler(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            Vector3 start = default(Vector3);
            Vector3 end = endValue;
            var tweener = new Tweener { duration = duration };
            tweener.startup = () =>
            {
                start = getter();
                end = tweener.isRelative || mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd ? start + endValue : endValue;
                if (mode == RotateMode.Fast)
                    end = new Vector3(start.x + Mathf.DeltaAngle(start.x, end.x), start.y + Mathf.DeltaAngle(start.y, end.y),
                        start.z + Mathf.DeltaAngle(start.z, end.z));
            };
            tweener.apply = (factor, loopsDone) => setter(start + (end - start) * (factor + loopsDone));
            Register(tweener);
            return tweener;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Every shortcut in this stub ignores its snapping argument, whereas in DOTween true
        /// rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position, v => target.position = v, endValue, duration).Targeting(target);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration).Targeting(target);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration).Targeting(target);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position.z, z => target.position = new Vector3(target.position.x, target.position.y, z), endValue, duration).Targeting(target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration).Targeting(target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration).Targeting(target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration).Targeting(target);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.ToEuler(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, mode).Targeting(target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.ToEuler(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, mode).Targeting(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).Targeting(target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.x, x => target.localScale = new Vector3(x, target.localScale.y, target.localScale.z), endValue, duration).Targeting(target);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration).Targeting(target);
        }

        public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale.z, z => target.localScale = new Vector3(target.localScale.x, target.localScale.y, z), endValue, duration).Targeting(target);
        }

        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return DOTween.Sequence().Append(Jump(() => target.position, v => target.position = v, endValue, jumpPower, numJumps, duration)).Targeting(target);
        }

        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return DOTween.Sequence().Append(Jump(() => target.localPosition, v => target.localPosition = v, endValue, jumpPower, numJumps, duration)).Targeting(target);
        }

        /// <summary>Moves to endValue while hopping numJumps times, each an arc jumpPower high.</summary>
        private static Tweener Jump(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            if (numJumps < 1) numJumps = 1;
            Vector3 start = default(Vector3);
            var tweener = new Tweener { duration = duration };
            tweener.startup = () => start = getter();
            tweener.apply = (factor, loopsDone) =>
            {
                Vector3 position = start + (endValue - start) * factor;
                float hop = factor * numJumps;
                hop -= Mathf.Floor(hop);
                if (factor >= 1f) hop = 0f;
                position.y += jumpPower * 4f * hop * (1f - hop);
                setter(position);
            };
            tweener.ease = Ease.Linear;
            DOTween.Register(tweener);
            return tweener;
        }

        /// <summary>
        /// Shakes the position around where it starts, vibrato times a second at most strength away,
        /// the direction turned randomly by up to randomness degrees; it ends back at the start.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = default(Vector3);
            Vector3 offset = Vector3.zero;
            int lastStep = -1;
            float angle = Random.Range(0f, 360f);
            int steps = Mathf.Max(1, Mathf.RoundToInt(vibrato * duration));
            var tweener = new Tweener { duration = duration, ease = Ease.Linear };
            tweener.startup = () => start = target.localPosition;
            tweener.apply = (factor, loopsDone) =>
            {
                int step = Mathf.Min(steps, (int)(factor * steps));
                if (step != lastStep)
                {
                    lastStep = step;
                    if (step >= steps)
                    {
                        offset = Vector3.zero;
                    }
                    else
                    {
                        angle += 180f + Random.Range(-randomness, randomness);
                        float size = fadeOut ? strength * (1f - (float)step / steps) : strength;
                        float radians = angle * Mathf.Deg2Rad;
                        offset = new Vector3(Mathf.Cos(radians) * size, Mathf.Sin(radians) * size, 0f);
                    }
                }
                target.localPosition = start + offset;
            };
            DOTween.Register(tweener);
            return tweener.Targeting(target);
        }

        /// <summary>
        /// Moves along the points at an even speed (straight lines between them); onWaypointChange
        /// gets the index of each waypoint reached (0 is the start).
        /// </summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // This stub ignores pathType, pathMode, resolution and gizmoColor, so a CatmullRom
            // path runs in straight lines between its points, whereas DOTween curves it.
            Vector3[] points = null;
            float[] lengths = null;
            float total = 0f;
            int lastWaypoint = -1;
            var tweener = new Tweener { duration = duration };
            tweener.startup = () =>
            {
                points = new Vector3[path.Length + 1];
                points[0] = target.position;
                path.CopyTo(points, 1);
                lengths = new float[points.Length];
                total = 0f;
                for (int i = 1; i < points.Length; i++)
                {
                    total += Vector3.Distance(points[i - 1], points[i]);
                    lengths[i] = total;
                }
            };
            tweener.apply = (factor, loopsDone) =>
            {
                float distance = Mathf.Clamp01(factor) * total;
                int i = 1;
                while (i < points.Length - 1 && lengths[i] < distance)
                    i++;
                float segment = lengths[i] - lengths[i - 1];
                float t = segment > 0f ? (distance - lengths[i - 1]) / segment : 1f;
                target.position = Vector3.Lerp(points[i - 1], points[i], t);
                int reached = 0;
                while (reached + 1 < points.Length && lengths[reached + 1] <= distance)
                    reached++;
                while (lastWaypoint < reached)
                {
                    lastWaypoint++;
                    if (tweener.onWaypointChange != null)
                        tweener.onWaypointChange(lastWaypoint);
                }
            };
            DOTween.Register(tweener);
            return tweener.Targeting(target);
        }

        public static Tweener DOColor(this LineRenderer target, Color2 startValue, Color2 endValue, float duration)
        {
            return DOTween.To(() => 0f, (float f) =>
            {
                target.startColor = startValue.ca + (endValue.ca - startValue.ca) * f;
                target.endColor = startValue.cb + (endValue.cb - startValue.cb) * f;
            }, 1f, duration).Targeting(target);
        }

        /// <summary>Kills the tweens of this target; with complete they first jump to their end.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOComplete(this Component target)
        {
            return DOTween.Complete(target);
        }
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration).Targeting(target);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).Targeting(target);
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration).Targeting(target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).Targeting(target);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).Targeting(target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration).Targeting(target);
        }
    }

    /// <summary>A tween that only waits: its OnComplete fires after the delay.</summary>
    public static class DOVirtual
    {
        /// <summary>
        /// DOTween's DelayedCall takes an ignoreTimeScale flag that defaults to true, but this stub
        /// never sets isIndependentUpdate, so the delay runs on scaled time.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            float elapsed = 0f;
            return DOTween.To(() => elapsed, x => elapsed = x, delay, delay).OnComplete(callback);
        }
    }
}
