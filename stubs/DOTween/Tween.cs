// Stand-in for DOTween (DG.Tweening): tweens, sequences and the manager that advances them each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// A timed change. Position counts the time played after the delay, across all loops; the value
    /// shown is worked out from it, so a tween can be moved to any time (sequences, Yoyo, Complete).
    /// </summary>
    public abstract class Tween
    {
        public object id;
        public object target;
        public float timeScale = 1f;
        public TweenCallback onStart;
        public TweenCallback onUpdate;
        public TweenCallback onComplete;
        public TweenCallback<int> onWaypointChange;

        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal float overshoot = 1.70158f;
        internal bool isRelative;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool started;
        internal bool complete;
        internal Sequence parent;
        internal float elapsedDelay;
        internal float position;

        internal bool Infinite
        {
            get { return loops < 0; }
        }

        /// <summary>Time after the delay until the last loop ends (infinite loops count once).</summary>
        internal float PlayDuration
        {
            get { return duration * (loops < 0 ? 1 : loops); }
        }

        /// <summary>Called once, when the tween first plays past its delay (captures start values).</summary>
        internal abstract void Startup();

        /// <summary>Shows the state at time inLoop of loop number loopIndex.</summary>
        internal abstract void Render(float inLoop, int loopIndex);

        /// <summary>Advances by one frame's time; used for tweens that are not inside a sequence.</summary>
        internal void Advance(float deltaTime)
        {
            if (!active || complete)
                return;
            deltaTime *= timeScale;
            if (elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                    return;
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            Goto(position + deltaTime);
        }

        /// <summary>Moves to a time measured from the tween's own start, delay included (used by sequences).</summary>
        internal void GotoWithDelay(float time)
        {
            if (time < delay)
            {
                if (started)
                    Goto(0f);
                return;
            }
            Goto(time - delay);
        }

        /// <summary>Moves to the given position, shows it and fires the callbacks crossed on the way.</summary>
        internal void Goto(float newPosition)
        {
            if (!active)
                return;
            if (!started)
            {
                started = true;
                Startup();
                if (onStart != null) onStart();
            }
            if (newPosition < 0f)
                newPosition = 0f;
            bool reachesEnd = !Infinite && newPosition >= PlayDuration;
            if (reachesEnd)
                newPosition = PlayDuration;
            int previousLoop = LoopOf(position);
            position = newPosition;
            int loop;
            float inLoop;
            if (reachesEnd)
            {
                loop = Math.Max(loops, 1) - 1;
                inLoop = duration;
            }
            else
            {
                loop = LoopOf(newPosition);
                inLoop = newPosition - loop * duration;
            }
            // Each loop passed on the way is first shown at its end, so what sits at the end of a
            // loop (a sequence's last callback) is not skipped.
            for (int passed = previousLoop; passed < loop && active; passed++)
                Render(duration, passed);
            if (!active)
                return;
            Render(inLoop, loop);
            if (onUpdate != null) onUpdate();
            if (!reachesEnd)
            {
                complete = false;
                return;
            }
            if (complete)
                return;
            complete = true;
            if (onComplete != null) onComplete();
            if (autoKill && parent == null)
                DoKill();
        }

        private int LoopOf(float time)
        {
            if (duration <= 0f)
                return 0;
            int loop = (int)(time / duration);
            if (!Infinite && loop > loops - 1)
                loop = Math.Max(loops, 1) - 1;
            return loop;
        }

        /// <summary>The eased fraction (0..1, beyond it for Back and Elastic) at time inLoop of a loop.</summary>
        internal float EasedFraction(float inLoop, int loopIndex)
        {
            float t = duration > 0f ? inLoop / duration : 1f;
            if (t > 1f) t = 1f;
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1)
                t = 1f - t;
            return EaseManager.Evaluate(ease, t, overshoot);
        }

        internal void DoKill()
        {
            if (!active)
                return;
            active = false;
            KillChildren();
        }

        internal virtual void KillChildren()
        {
        }
    }

    /// <summary>A tween of one value between its start (read when it starts) and an end value.</summary>
    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float, int> apply;

        internal Tweener()
        {
            ease = Ease.OutQuad;
        }

        internal override void Startup()
        {
            if (startup != null) startup();
        }

        internal override void Render(float inLoop, int loopIndex)
        {
            float factor = EasedFraction(inLoop, loopIndex);
            apply(factor, loopType == LoopType.Incremental ? loopIndex : 0);
        }

        /// <summary>
        /// Builds a tween of a value read by getter and written by setter. lerp(start, end, f) must not
        /// clamp f; add is used for relative end values and incremental loops.
        /// </summary>
        internal static Tweener Create<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            var tweener = new Tweener();
            tweener.duration = duration;
            T start = default(T);
            T end = endValue;
            tweener.startup = () =>
            {
                start = getter();
                end = tweener.isRelative ? add(start, endValue) : endValue;
            };
            tweener.apply = (factor, loopsDone) =>
            {
                setter(lerp(start, end, factor + loopsDone));
            };
            DOTween.Register(tweener);
            return tweener;
        }
    }

    /// <summary>Tweens and callbacks placed on one timeline, played as a single tween.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastAppendAt;
        private float lastRenderedTime = -1f;
        private int lastRenderedLoop = -1;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(float at, Tween tween)
        {
            if (tween.parent == null)
                DOTween.Unregister(tween);
            tween.parent = this;
            items.Add(new Item { at = at, tween = tween });
            float end = at + tween.delay + tween.PlayDuration;
            if (end > duration)
                duration = end;
        }

        internal void AddCallback(float at, TweenCallback callback)
        {
            items.Add(new Item { at = at, callback = callback });
            if (at > duration)
                duration = at;
        }

        internal void AddAtEnd(Tween tween)
        {
            lastAppendAt = duration;
            Add(duration, tween);
        }

        internal void AddJoined(Tween tween)
        {
            Add(lastAppendAt, tween);
        }

        internal void Prepend(float interval)
        {
            for (int i = 0; i < items.Count; i++)
                items[i].at += interval;
            lastAppendAt += interval;
            duration += interval;
        }

        internal void AddInterval(float interval)
        {
            duration += interval;
        }

        internal override void Startup()
        {
        }

        internal override void Render(float inLoop, int loopIndex)
        {
            float time = EasedFraction(inLoop, loopIndex) * duration;
            if (loopIndex != lastRenderedLoop)
            {
                lastRenderedLoop = loopIndex;
                lastRenderedTime = -1f;
            }
            for (int i = 0; i < items.Count && active; i++)
            {
                Item item = items[i];
                if (item.tween != null)
                {
                    if (time >= item.at || item.tween.started)
                        item.tween.GotoWithDelay(time - item.at);
                }
                else if (item.at <= time && item.at > lastRenderedTime)
                {
                    item.callback();
                }
            }
            lastRenderedTime = time;
        }

        internal override void KillChildren()
        {
            for (int i = 0; i < items.Count; i++)
                if (items[i].tween != null)
                    items[i].tween.DoKill();
        }
    }

    /// <summary>Creates tweens and advances every playing one by the frame's time.</summary>
    public static partial class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        private static bool hooked;

        /// <summary>Hooks Update into the engine's frame loop (after the scripts' Update) the first time a tween is made.</summary>
        private static void EnsureUpdater()
        {
            if (hooked)
                return;
            hooked = true;
            UnityEngine.Engine.OnUpdate += () => Update(UnityEngine.Time.deltaTime, UnityEngine.Time.unscaledDeltaTime);
            UnityEngine.Engine.OnReset += () => tweens.Clear();
        }

        internal static void Register(Tween tween)
        {
            EnsureUpdater();
            tweens.Add(tween);
        }

        internal static void Unregister(Tween tween)
        {
            tweens.Remove(tween);
        }

        /// <summary>Advances all tweens; deltaTime is scaled time, unscaledDeltaTime is used by SetUpdate(true).</summary>
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            Tween[] current = tweens.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                Tween tween = current[i];
                if (!tween.active || tween.parent != null)
                    continue;
                // As DOTween's safe mode does, a tween whose target was destroyed, or whose update
                // throws, is killed instead of stopping the other tweens.
                var targetObject = tween.target as UnityEngine.Object;
                if (tween.target is UnityEngine.Object && targetObject == null)
                {
                    tween.DoKill();
                    continue;
                }
                try
                {
                    tween.Advance(tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("DOTween: a tween was killed after an error in its update: " + e.Message);
                    tween.DoKill();
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            Register(sequence);
            return sequence;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Tweener.Create(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);
        }

        /// <summary>Tweens a virtual float from one value to another, handing each step to setter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float value = startValue;
            return To(() => value, x =>
            {
                value = x;
                setter(x);
            }, endValue, duration);
        }

        /// <summary>DOTween.To with the setter given before the getter, as some callers write it.</summary>
        public static Tweener To(DOSetter<float> setter, DOGetter<float> getter, float endValue, float duration)
        {
            return To(getter, setter, endValue, duration);
        }

        /// <summary>Kills every tween whose id or target equals targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            Tween[] current = tweens.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                Tween tween = current[i];
                if (tween.active && tween.parent == null && (Equals(tween.id, targetOrId) || Equals(tween.target, targetOrId)))
                {
                    TweenExtensions.Kill(tween, complete);
                    count++;
                }
            }
            return count;
        }

        /// <summary>Completes every tween whose id or target equals targetOrId; returns how many.</summary>
        internal static int Complete(object targetOrId)
        {
            int count = 0;
            Tween[] current = tweens.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                Tween tween = current[i];
                if (tween.active && tween.parent == null && (Equals(tween.id, targetOrId) || Equals(tween.target, targetOrId)))
                {
                    TweenExtensions.Complete(tween);
                    count++;
                }
            }
            return count;
        }
    }
}
