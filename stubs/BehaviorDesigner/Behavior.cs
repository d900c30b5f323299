// Stand-in for the Behavior Designer runtime core: the component that owns a behavior tree and ticks it each frame.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>A tree kept as an asset, so several Behaviors can run the same tasks' layout.</summary>
    public class ExternalBehavior : ScriptableObject
    {
        /// <summary>The tree's top task, as the editor would have stored it.</summary>
        public Task RootTask;
    }

    public class Behavior : MonoBehaviour
    {
        /// <summary>Runs one tree: each Tick carries on from the tasks still Running.</summary>
        internal sealed class TreeRunner
        {
            private readonly Task root;
            private int tick;

            public TreeRunner(Behavior owner, Task root)
            {
                this.root = root;
                Visit(root, t =>
                {
                    t.Bind(owner);
                    t.lastTick = -1;
                });
                Visit(root, t => t.OnAwake());
            }

            public TaskStatus Tick()
            {
                tick++;
                return Run(root);
            }

            /// <summary>Ends every task still running (OnEnd), deepest first.</summary>
            public void Stop()
            {
                End(root);
            }

            private TaskStatus Run(Task task)
            {
                task.lastTick = tick;
                if (!task.isRunning)
                {
                    task.isRunning = true;
                    task.OnStart();
                }
                TaskStatus status;
                var parent = task as ParentTask;
                if (parent != null)
                {
                    status = TaskStatus.Inactive;
                    while (parent.CanExecute())
                    {
                        Task child = parent.Children[parent.CurrentChildIndex()];
                        // A task runs at most once a tick; a parent that would start it again waits
                        // for the next frame.
                        if (!child.isRunning && child.lastTick == tick)
                            return TaskStatus.Running;
                        if (!child.isRunning)
                            parent.OnChildStarted();
                        status = Run(child);
                        if (status == TaskStatus.Running)
                            return TaskStatus.Running;
                        parent.OnChildExecuted(status);
                    }
                    for (int i = 0; i < parent.Children.Count; i++)
                        End(parent.Children[i]);
                    status = parent.OverrideStatus(status);
                }
                else
                {
                    status = task.OnUpdate();
                }
                if (status != TaskStatus.Running)
                {
                    task.isRunning = false;
                    task.OnEnd();
                }
                return status;
            }

            private static void End(Task task)
            {
                if (!task.isRunning)
                    return;
                var parent = task as ParentTask;
                if (parent != null)
                    for (int i = 0; i < parent.Children.Count; i++)
                        End(parent.Children[i]);
                task.isRunning = false;
                task.OnEnd();
            }

            private static void Visit(Task task, System.Action<Task> action)
            {
                action(task);
                var parent = task as ParentTask;
                if (parent != null)
                    for (int i = 0; i < parent.Children.Count; i++)
                        Visit(parent.Children[i], action);
            }
        }

        /// <summary>Tells trees apart when a GameObject holds several.</summary>
        public int Group;
        public bool StartWhenEnabled = true;
        public bool RestartWhenComplete;
        public ExternalBehavior ExternalBehavior;

        private Task rootTask;
        private readonly List<SharedVariable> variables = new List<SharedVariable>();
        private TreeRunner runner;
        private bool paused;

        public event System.Action OnBehaviorEnd;

        /// <summary>The tree's top task; the ExternalBehavior's when none is set here.</summary>
        public Task RootTask
        {
            get { return rootTask != null ? rootTask : (ExternalBehavior != null ? ExternalBehavior.RootTask : null); }
            set { rootTask = value; }
        }

        /// <summary>Status of the last tick; Running while the tree runs, Inactive before it starts.</summary>
        public TaskStatus ExecutionStatus { get; private set; }

        public SharedVariable GetVariable(string name)
        {
            for (int i = 0; i < variables.Count; i++)
                if (variables[i].Name == name)
                    return variables[i];
            return null;
        }

        /// <summary>Gives the named variable item's value, adding item as that variable if the tree has none.</summary>
        public void SetVariable(string name, SharedVariable item)
        {
            SharedVariable existing = GetVariable(name);
            if (existing != null)
            {
                existing.SetValue(item.GetValue());
                return;
            }
            item.Name = name;
            variables.Add(item);
        }

        public List<SharedVariable> GetAllVariables()
        {
            return variables;
        }

        /// <summary>Starts the tree, or resumes it when paused.</summary>
        public void EnableBehavior()
        {
            if (paused && runner != null)
            {
                paused = false;
                return;
            }
            if (runner != null || RootTask == null)
                return;
            runner = new TreeRunner(this, RootTask);
            ExecutionStatus = TaskStatus.Running;
        }

        public void DisableBehavior()
        {
            DisableBehavior(false);
        }

        /// <summary>Pauses the tree (it keeps its place), or stops it and ends its running tasks.</summary>
        public void DisableBehavior(bool pause)
        {
            if (runner == null)
                return;
            if (pause)
            {
                paused = true;
                return;
            }
            runner.Stop();
            runner = null;
            paused = false;
            if (OnBehaviorEnd != null)
                OnBehaviorEnd();
        }

        /// <summary>No task in the project listens for tree events, so an event reaches no one.</summary>
        public void SendEvent(string name)
        {
        }

        public void SendEvent(string name, object arg1)
        {
        }

        public void SendEvent(string name, object arg1, object arg2)
        {
        }

        public void SendEvent(string name, object arg1, object arg2, object arg3)
        {
        }

        /// <summary>Runs the tree one step; when it ends it restarts or stops as RestartWhenComplete says.</summary>
        public TaskStatus Tick()
        {
            if (runner == null || paused)
                return ExecutionStatus;
            ExecutionStatus = runner.Tick();
            if (ExecutionStatus != TaskStatus.Running)
            {
                runner = null;
                if (OnBehaviorEnd != null)
                    OnBehaviorEnd();
                if (RestartWhenComplete)
                    EnableBehavior();
            }
            return ExecutionStatus;
        }

        private void Start()
        {
            if (StartWhenEnabled)
                EnableBehavior();
        }

        private void Update()
        {
            Tick();
        }

        private void OnDestroy()
        {
            if (runner != null)
                runner.Stop();
            runner = null;
        }
    }
}
