// Stand-in for the Behavior Designer runtime core: task classes, task status and the task attributes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }

    /// <summary>A node of a behavior tree. The owning Behavior calls the On* methods as the tree runs.</summary>
    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;

        /// <summary>Set while OnStart has run and OnEnd has not.</summary>
        internal bool isRunning;

        /// <summary>The tick of its tree in which the task last ran.</summary>
        internal int lastTick = -1;

        public Behavior Owner { get; internal set; }

        internal void Bind(Behavior owner)
        {
            Owner = owner;
            gameObject = owner.gameObject;
            transform = owner.transform;
        }

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public virtual void OnEnd()
        {
        }

        public virtual void OnReset()
        {
        }

        /// <summary>The given object, or the tree's own GameObject when it is null.</summary>
        protected GameObject GetDefaultGameObject(GameObject go)
        {
            return go == null ? gameObject : go;
        }
    }

    /// <summary>A leaf task that does something.</summary>
    public abstract class Action : Task
    {
    }

    /// <summary>A leaf task that checks something.</summary>
    public abstract class Conditional : Task
    {
    }

    /// <summary>
    /// A task with children. While CanExecute is true the tree runs the child at CurrentChildIndex
    /// and reports its status to OnChildExecuted; the last child status (through OverrideStatus)
    /// becomes this task's status.
    /// </summary>
    public abstract class ParentTask : Task
    {
        protected List<Task> children = new List<Task>();

        public List<Task> Children
        {
            get { return children; }
        }

        public virtual void AddChild(Task child, int index)
        {
            children.Insert(index, child);
        }

        public virtual int CurrentChildIndex()
        {
            return 0;
        }

        public virtual bool CanExecute()
        {
            return true;
        }

        public virtual void OnChildStarted()
        {
        }

        public virtual void OnChildExecuted(TaskStatus childStatus)
        {
        }

        public virtual void OnConditionalAbort(int childIndex)
        {
        }

        public virtual TaskStatus OverrideStatus(TaskStatus status)
        {
            return status;
        }
    }

    public abstract class Composite : ParentTask
    {
    }

    /// <summary>A parent of one child that changes how or whether it runs.</summary>
    public abstract class Decorator : ParentTask
    {
        protected TaskStatus executionStatus = TaskStatus.Inactive;

        public override bool CanExecute()
        {
            return executionStatus == TaskStatus.Inactive || executionStatus == TaskStatus.Running;
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            executionStatus = childStatus;
        }

        public override void OnEnd()
        {
            executionStatus = TaskStatus.Inactive;
        }
    }

    /// <summary>Runs its child until an InterruptTasks task interrupts it with a status, which it then returns.</summary>
    public class InterruptibleTask : Decorator
    {
        private TaskStatus interruptStatus = TaskStatus.Inactive;

        /// <summary>Interrupts the running child; this task ends with the given status.</summary>
        public void DoInterrupt(TaskStatus status)
        {
            interruptStatus = status;
        }

        public override bool CanExecute()
        {
            return interruptStatus == TaskStatus.Inactive && base.CanExecute();
        }

        public override TaskStatus OverrideStatus(TaskStatus status)
        {
            return interruptStatus == TaskStatus.Inactive ? status : interruptStatus;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            interruptStatus = TaskStatus.Inactive;
        }
    }

    /// <summary>Runs the tree of another ExternalBehavior in place of this task.</summary>
    public abstract class BehaviorReference : Action
    {
        public ExternalBehavior[] externalBehaviors;

        private Behavior.TreeRunner runner;

        public override void OnStart()
        {
            runner = null;
            if (externalBehaviors != null && externalBehaviors.Length > 0 && externalBehaviors[0] != null
                && externalBehaviors[0].RootTask != null)
            {
                runner = new Behavior.TreeRunner(Owner, externalBehaviors[0].RootTask);
            }
        }

        public override TaskStatus OnUpdate()
        {
            return runner == null ? TaskStatus.Failure : runner.Tick();
        }

        public override void OnEnd()
        {
            if (runner != null)
                runner.Stop();
            runner = null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TaskDescriptionAttribute : Attribute
    {
        public readonly string mDescription;

        public TaskDescriptionAttribute(string description)
        {
            mDescription = description;
        }

        public string Description
        {
            get { return mDescription; }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TaskCategoryAttribute : Attribute
    {
        public readonly string mCategory;

        public TaskCategoryAttribute(string category)
        {
            mCategory = category;
        }

        public string Category
        {
            get { return mCategory; }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TaskIconAttribute : Attribute
    {
        public readonly string mIconPath;

        public TaskIconAttribute(string iconPath)
        {
            mIconPath = iconPath;
        }

        public string IconPath
        {
            get { return mIconPath; }
        }
    }

    /// <summary>Marks a task field that must be assigned.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequiredFieldAttribute : Attribute
    {
    }

    /// <summary>Marks a shared variable field that must be bound to a shared variable.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class SharedRequiredAttribute : Attribute
    {
    }

    /// <summary>Base of the attributes that pick the editor drawer of a task field.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ObjectDrawerAttribute : Attribute
    {
    }
}

namespace BehaviorDesigner.Runtime
{
    /// <summary>The text the editor shows for a task field.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TooltipAttribute : Attribute
    {
        public readonly string mTooltip;

        public TooltipAttribute(string tooltip)
        {
            mTooltip = tooltip;
        }

        public string Tooltip
        {
            get { return mTooltip; }
        }
    }

    /// <summary>The documentation page of a task.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HelpURLAttribute : Attribute
    {
        public readonly string mURL;

        public HelpURLAttribute(string url)
        {
            mURL = url;
        }

        public string URL
        {
            get { return mURL; }
        }
    }
}
