/*
 * Runs per-step actions grouped under timelines: an ActionTimeline owns a list of Event objects,
 * updates each enabled one, then drops those disabled during the pass. An event ends itself
 * through RemoveThis, which asks its owner to clear its IsEnable flag, so the list is not shrunk
 * while it is being walked. DelayedAction fires its callback once after enough steps, and
 * Projectile2 moves a unit's DefaultPose in a straight line and then fires its callback. An event
 * must be added with AddAction before its Update runs, since RemoveThis calls into the owner set
 * there.
 */
using System.Collections.Generic;

namespace Rebellion.Battle
{
    public class ActionTimeline
    {
        public bool IsEnable { get { return m_IsEnable; } set { m_IsEnable = value; } }

        public void Update()
        {
            // Count is read on every pass, so events added during this loop are appended and also
            // updated in the same call.
            for (int i = 0; i < m_Events.Count; i++)
            {
                if (m_Events[i].IsEnable)
                {
                    m_Events[i].Update();
                }
            }
            // The backward pass runs only after every enabled event has had its turn, so events
            // disabled by their own Update or by a callback are dropped at the end of this step.
            for (int i = m_Events.Count - 1; i >= 0; i--)
            {
                if (!m_Events[i].IsEnable)
                    m_Events.Remove(m_Events[i]);
            }
        }

        /// <summary>
        /// 添加单元事件
        /// </summary>
        public void AddAction(Event action)
        {
            m_Events.Add(action);
            // This owner link is what RemoveThis goes through; an event never added here has a
            // null owner.
            action.SetOwner(this);
        }

        /// <summary>
        /// 移除单元事件
        /// </summary>
        public void RemoveAction(Event action)
        {
            // Only clears the flag; the entry is dropped at the end of the owning Update, so this
            // can be called from inside an event's Update without changing the list mid-loop.
            action.IsEnable = false;
        }

        /// <summary>
        /// 清除所有事件
        /// </summary>
        public void Clear()
        {
            // Removes entries at once, unlike RemoveAction, which defers removal.
            for (int i = m_Events.Count - 1; i >= 0; i--)
            {
                m_Events.Remove(m_Events[i]);
            }
        }

        /// <summary>
        /// 移除指定标签的单元事件
        /// </summary>
        public void RemoveByTag(string tag)
        {
            for (int i = m_Events.Count - 1; i >= 0; i--)
            {
                // Equals is called on tag, so tag must be non-null; events whose Tag is null never
                // match. Matches are removed at once, not deferred.
                if (tag.Equals(m_Events[i].Tag))
                    m_Events.Remove(m_Events[i]);
            }
        }

        /// <summary>
        /// 移除指定名称的单元事件
        /// </summary>
        public void RemoveByName(string name)
        {
            for (int i = m_Events.Count - 1; i >= 0; i--)
            {
                // Same rules as RemoveByTag: name must be non-null and matches go immediately.
                if (name.Equals(m_Events[i].Name))
                    m_Events.Remove(m_Events[i]);
            }
        }

        private List<Event> m_Events = new List<Event>();
        private bool m_IsEnable = true;
    }

    public class DelayedAction : Event
    {
        public void InitData(Fixed delay, ActionCallback dele)
        {
            Name = "DelayDo";
            m_Delay = delay;
            Callback = dele;
        }

        public override void Update()
        {
            // Each Update adds one GameState.StepSize; with a delay of 3 and a step of 1 the
            // callback runs on the third Update, and a zero delay fires on the first.
            m_CurrentTime = Fixed.Add(m_CurrentTime, GameState.StepSize);
            if (Fixed.NotLess(m_CurrentTime, m_Delay))
            {
                // Disabling here makes the event fire only once; the owning timeline drops it
                // after its current pass.
                this.RemoveThis();
                if (Callback != null)
                    Callback();
            }
        }

        private Fixed m_Delay = Fixed.Zero;
        private Fixed m_CurrentTime = Fixed.Zero;
    }

    public class Projectile2 : Event
    {
        public void InitData(Unit2 unit, Vector32 position, Vector32 targetPos, Fixed duration, ActionCallback func)
        {
            Name = "MoveTo";
            Unit = unit;
            Unit.DefaultPose = position;
            m_StartPos = position;
            m_TargetPos = targetPos;
            m_Duration = duration;
            // A zero duration becomes 0.1 so the division in Update never has a zero divisor.
            if (Fixed.Equality(m_Duration, Fixed.Zero))
            {
                m_Duration = Fixed.FromValue(0.1f);
            }
            Callback = func;
            // Update places the unit at the start point plus this offset times progress.
            m_DirVector = Vector32.Subtract(targetPos, position);
        }

        public override void Update()
        {
            bool finished = false;
            m_CurrentTime = Fixed.Add(m_CurrentTime, GameState.StepSize);
            // Progress is elapsed time over duration, clamped to 1: with duration 3 and step 1 the
            // unit sits at one third, two thirds, then exactly the target on the third Update,
            // when the callback fires.
            Fixed progress = Fixed.Divide(m_CurrentTime, m_Duration);
            if (Fixed.NotLess(progress, Fixed.FromValue(1L)))
            {
                progress = Fixed.FromValue(1L);
                finished = true;
            }
            Vector32 vec = Vector32.Multiply(m_DirVector, progress);
            Vector32 pos = Vector32.Add(m_StartPos, vec);
            Unit.DefaultPose = pos;
            if (finished)
            {
                RemoveThis();
                if (Callback != null)
                    Callback();
            }
        }

        private Vector32 m_DirVector = new Vector32(Fixed.Zero, Fixed.Zero, Fixed.Zero);
        private Fixed m_Duration = Fixed.Zero;
        private Fixed m_CurrentTime = Fixed.Zero;
        private Vector32 m_StartPos = new Vector32(Fixed.Zero, Fixed.Zero, Fixed.Zero);
        private Vector32 m_TargetPos = new Vector32(Fixed.Zero, Fixed.Zero, Fixed.Zero);
    }

    /// <summary>
    /// Base action holding the callback, tag, name, unit and owning timeline; its Update does
    /// nothing, so subclasses override it to act each step.
    /// </summary>
    public class Event
    {
        public ActionCallback Callback { get { return m_Callback; } set { m_Callback = value; } }
        public bool IsEnable { get { return m_IsEnable; } set { m_IsEnable = value; } }
        public string Tag { get { return m_Tag; } set { m_Tag = value; } }
        public string Name { get { return m_Name; } set { m_Name = value; } }
        public Unit2 Unit { get { return m_Unit; } set { m_Unit = value; } }

        public void SetOwner(ActionTimeline owner)
        {
            m_Owner = owner;
        }

        public ActionTimeline GetOwner()
        {
            return m_Owner;
        }

        public void RemoveThis()
        {
            m_Owner.RemoveAction(this);
        }

        public void SetTag(string tag)
        {
            Tag = tag;
        }

        public virtual void Update()
        {
        }

        private ActionCallback m_Callback;
        private string m_Tag;
        private string m_Name;
        private Unit2 m_Unit;
        private ActionTimeline m_Owner;
        private bool m_IsEnable = true;
    }
}
