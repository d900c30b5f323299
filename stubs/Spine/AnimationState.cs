// Stand-in for the Spine runtime (Spine): animation tracks whose entries play for their animation's duration as time passes.
using System;

namespace Spine
{
    /// <summary>One animation playing (or queued) on a track.</summary>
    public class TrackEntry
    {
        internal AnimationState state;
        internal TrackEntry next;
        internal bool completedOnce;
        internal bool started;
        internal bool isEmpty;
        internal bool eventsApplied;

        public AnimationEntry Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; }
        public float TrackTime { get; set; }
        public float MixTime { get; set; }

        /// <summary>Track time at which a queued entry replaces the one before it.</summary>
        internal float Delay;
        internal float MixDuration;
        internal float AnimationEnd;

        public event AnimationState.TrackEntryHandler Start;
        public event AnimationState.TrackEntryHandler Interrupt;
        public event AnimationState.TrackEntryHandler End;
        public event AnimationState.TrackEntryHandler Dispose;
        public event AnimationState.TrackEntryHandler Complete;
        public event AnimationState.AnimationEventHandler Event;

        internal void FireStart()
        {
            if (Start != null) Start(this);
            state.FireStart(this);
        }

        internal void FireInterrupt()
        {
            if (Interrupt != null) Interrupt(this);
            state.FireInterrupt(this);
        }

        internal void FireEnd()
        {
            if (End != null) End(this);
            state.FireEnd(this);
            if (Dispose != null) Dispose(this);
            state.FireDispose(this);
        }

        internal void FireComplete()
        {
            if (Complete != null) Complete(this);
            state.FireComplete(this);
        }

        internal void FireEvent(SpineEventArgs e)
        {
            if (Event != null) Event(this, e);
            state.FireEvent(this, e);
        }

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }

    /// <summary>
    /// Plays animations on numbered tracks. Update advances every track: an entry fires Complete each
    /// time it reaches the end of its animation, queued entries start when their delay has passed,
    /// and an empty animation clears its track once its mix time is over.
    /// </summary>
    public class AnimationState
    {
        public delegate void TrackEntryHandler(TrackEntry trackEntry);

        public delegate void AnimationEventHandler(TrackEntry trackEntry, SpineEventArgs e);

        private static readonly AnimationEntry EmptyAnimation = new AnimationEntry("<empty>", new ItemList<Timeline>(), 0f);

        private readonly ItemList<TrackEntry> tracks = new ItemList<TrackEntry>();

        public AnimationStateData Data { get; private set; }
        public float TimeScale { get; set; }

        public ItemList<TrackEntry> Tracks
        {
            get { return tracks; }
        }

        public event AnimationState.TrackEntryHandler Start;
        public event AnimationState.TrackEntryHandler Interrupt;
        public event AnimationState.TrackEntryHandler End;
        public event AnimationState.TrackEntryHandler Dispose;
        public event AnimationState.TrackEntryHandler Complete;
        public event AnimationState.AnimationEventHandler Event;

        public AnimationState(AnimationStateData data)
        {
            Data = data;
            TimeScale = 1f;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks.Items[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            // Unlike Spine, which throws ArgumentException for a name its skeleton data lacks,
            // this passes the name to SkeletonData.FindOrAddPlaceholder, and it throws
            // InvalidOperationException when there is no AnimationStateData or SkeletonData.
            return SetAnimation(trackIndex, FindOrPlaceholder(animationName), loop);
        }

        /// <summary>Replaces what the track plays (and drops what was queued on it).</summary>
        public TrackEntry SetAnimation(int trackIndex, AnimationEntry animation, bool loop)
        {
            if (animation == null)
                throw new ArgumentNullException("animation");
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry, true);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, FindOrPlaceholder(animationName), loop, delay);
        }

        /// <summary>
        /// Queues an animation after the track's last entry. A delay of 0 or less counts from the end
        /// of the previous animation (less the mix time); with an empty track it plays at once.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, AnimationEntry animation, bool loop, float delay)
        {
            if (animation == null)
                throw new ArgumentNullException("animation");
            TrackEntry last = GetCurrent(trackIndex);
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            if (last == null)
            {
                entry.Delay = 0f;
                SetCurrent(trackIndex, entry, false);
                return entry;
            }
            while (last.next != null)
                last = last.next;
            last.next = entry;
            if (delay <= 0f)
            {
                float duration = last.AnimationEnd;
                delay = (duration > 0f ? duration : 0f) + delay;
                if (delay < 0f) delay = 0f;
            }
            entry.Delay = delay;
            return entry;
        }

        /// <summary>SetEmptyAnimation under the name some callers use.</summary>
        public TrackEntry EmptyTrack(int trackIndex, float mixDuration)
        {
            return SetEmptyAnimation(trackIndex, mixDuration);
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            TrackEntry entry = SetAnimation(trackIndex, EmptyAnimation, false);
            entry.isEmpty = true;
            entry.MixDuration = mixDuration;
            return entry;
        }

        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
        {
            TrackEntry entry = AddAnimation(trackIndex, EmptyAnimation, false, delay);
            entry.isEmpty = true;
            entry.MixDuration = mixDuration;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null)
                return;
            // Queued entries are dropped without Dispose, whereas Spine disposes each of them; the
            // current entry gets End and Dispose right away.
            tracks.Items[trackIndex] = null;
            current.next = null;
            current.FireEnd();
        }

        public void ClearTracks()
        {
            for (int i = 0; i < tracks.Count; i++)
                ClearTrack(i);
        }

        /// <summary>Advances every track by delta seconds (times TimeScale and each entry's TimeScale).</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks.Items[i];
                if (current == null)
                    continue;
                float step = delta * current.TimeScale;
                float before = current.TrackTime;
                current.TrackTime += step;
                FireEvents(current, before);
                FireCompletes(current, before);
                // Listeners run inside FireEvents and FireCompletes, not queued and drained after
                // the update as in Spine, so one of them may have set or cleared this track; an
                // entry that has been replaced is not advanced further.
                if (tracks.Items[i] != current)
                    continue;
                TrackEntry next = current.next;
                if (next != null && current.TrackTime >= next.Delay)
                {
                    float carried = current.TrackTime - next.Delay;
                    current.next = null;
                    SetCurrent(i, next, true);
                    if (tracks.Items[i] == next)
                    {
                        next.TrackTime = carried * next.TimeScale;
                        FireCompletes(next, 0f);
                    }
                    continue;
                }
                if (current.isEmpty && current.next == null && current.TrackTime >= current.MixDuration)
                    ClearTrack(i);
            }
        }

        /// <summary>
        /// Poses the skeleton's bones: from the setup pose, each track in turn applies its animation's rotate timelines at
        /// the entry's time (wrapped into the animation when it loops, held at its end when not), so a later track wins.
        /// </summary>
        public void Apply(Skeleton skeleton)
        {
            skeleton.SetBonesToSetupPose();
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks.Items[i];
                if (current == null || current.isEmpty)
                    continue;
                float length = current.AnimationEnd, time = current.TrackTime;
                time = length <= 0f ? 0f : current.Loop ? time % length : Math.Min(time, length);
                // Unlike Spine's Apply, nothing mixes: the replaced entry and MixDuration play no
                // part, and timelines of any other kind are passed over.
                foreach (Timeline timeline in current.Animation.Timelines)
                    (timeline as RotateTimeline)?.Apply(skeleton, time);
            }
        }

        /// <summary>
        /// Fires the animation's events whose time was passed between before and the entry's TrackTime (on the entry's
        /// first update also those at time 0, as Spine's last applied time starts below 0); a clip that does not loop,
        /// or lasts 0, passes its events once.
        /// </summary>
        private static void FireEvents(TrackEntry entry, float before)
        {
            var timeline = entry.Animation == null ? null : entry.Animation.Timelines.Find(t => t is EventTimeline) as EventTimeline;
            if (timeline == null || timeline.Events == null)
                return;
            float from = entry.eventsApplied ? before : -1f;
            entry.eventsApplied = true;
            float length = entry.AnimationEnd, to = entry.TrackTime;
            bool once = !entry.Loop || length <= 0f;
            if (once)
                to = Math.Min(to, Math.Max(length, 0f));
            for (float loopStart = once ? 0f : Math.Max(0f, (float)Math.Floor(from / length) * length); loopStart <= to; loopStart += length)
            {
                foreach (SpineEventArgs e in timeline.Events)
                {
                    float at = loopStart + e.Time;
                    if (at > from && at <= to)
                        entry.FireEvent(e);
                }
                if (once)
                    break;
            }
        }

        private void FireCompletes(TrackEntry entry, float before)
        {
            float length = entry.AnimationEnd;
            if (entry.isEmpty)
                return;
            if (length <= 0f)
            {
                if (!entry.completedOnce)
                {
                    entry.completedOnce = true;
                    entry.FireComplete();
                }
                return;
            }
            if (!entry.Loop)
            {
                if (!entry.completedOnce && entry.TrackTime >= length)
                {
                    entry.completedOnce = true;
                    entry.FireComplete();
                }
                return;
            }
            int loopsBefore = (int)(before / length);
            int loopsNow = (int)(entry.TrackTime / length);
            for (int n = loopsBefore; n < loopsNow && GetCurrent(entry.TrackIndex) == entry; n++)
                entry.FireComplete();
        }

        private TrackEntry NewEntry(int trackIndex, AnimationEntry animation, bool loop)
        {
            return new TrackEntry
            {
                state = this,
                Animation = animation,
                TrackIndex = trackIndex,
                Loop = loop,
                TimeScale = 1f,
                AnimationEnd = animation.Duration,
                MixDuration = Data != null ? Data.DefaultMix : 0f
            };
        }

        private void SetCurrent(int trackIndex, TrackEntry entry, bool interrupt)
        {
            while (tracks.Count <= trackIndex)
                tracks.Add(null);
            TrackEntry previous = tracks.Items[trackIndex];
            tracks.Items[trackIndex] = entry;
            if (previous != null)
            {
                // The replaced entry ends at once, and its queue is dropped without Dispose; Spine
                // keeps it as the entry being mixed from until the mix is over, ends it only then,
                // and disposes the queue.
                previous.next = null;
                if (interrupt)
                    previous.FireInterrupt();
                previous.FireEnd();
            }
            if (tracks.Items[trackIndex] == entry)
            {
                entry.started = true;
                entry.FireStart();
            }
        }

        private AnimationEntry FindOrPlaceholder(string animationName)
        {
            if (Data == null || Data.SkeletonData == null)
                throw new InvalidOperationException("AnimationState has no skeleton data.");
            return Data.SkeletonData.FindOrAddPlaceholder(animationName);
        }

        internal void FireStart(TrackEntry entry)
        {
            if (Start != null) Start(entry);
        }

        internal void FireInterrupt(TrackEntry entry)
        {
            if (Interrupt != null) Interrupt(entry);
        }

        internal void FireEnd(TrackEntry entry)
        {
            if (End != null) End(entry);
        }

        internal void FireDispose(TrackEntry entry)
        {
            if (Dispose != null) Dispose(entry);
        }

        internal void FireComplete(TrackEntry entry)
        {
            if (Complete != null) Complete(entry);
        }

        internal void FireEvent(TrackEntry entry, SpineEventArgs e)
        {
            if (Event != null) Event(entry, e);
        }
    }

    /// <summary>The skeleton data of an AnimationState, and the mix time between animations.</summary>
    public class AnimationStateData
    {
        public SkeletonData SkeletonData { get; private set; }
        public float DefaultMix { get; set; }

        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData;
        }
    }
}
