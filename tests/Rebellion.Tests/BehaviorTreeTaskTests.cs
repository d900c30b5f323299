/*
 * Builds small behavior trees out of the project's tasks on new GameObjects, lets the engine's
 * frame loop tick them, then checks the tree's ExecutionStatus and what the tasks changed in the
 * scene. Each test calls Engine.Reset first, so that objects and trees from earlier tests are gone
 * before its own are built. NewTree attaches and configures a tree, and Sequence chains tasks into
 * one root. CountingTask records how often a tree ran it and returns whatever status the test
 * picks.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Basic.Math;
using BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables;
using BehaviorDesigner.Runtime.Tasks.Basic.UnityDebug;
using BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The project's Behavior Designer tasks run in a tree of the stand-in runtime, ticked by the frame loop.
    /// </summary>
    [Collection("Engine")]
    public class BehaviorTreeTaskTests
    {
        /// <summary>
        /// Only adds and configures the component; the callers then run frames so that a tree with
        /// StartWhenEnabled set starts and ticks.
        /// </summary>
        private static BehaviorTree NewTree(string name, Task root, bool startWhenEnabled = true)
        {
            var tree = new GameObject(name).AddComponent<BehaviorTree>();
            tree.StartWhenEnabled = startWhenEnabled;
            tree.RootTask = root;
            return tree;
        }

        /// <summary>
        /// Each child gets its argument position as its index, so the sequence runs the children in
        /// the order they are passed.
        /// </summary>
        private static SequenceTask Sequence(params Task[] children)
        {
            var sequence = new SequenceTask();
            for (int i = 0; i < children.Length; i++)
            {
                sequence.AddChild(children[i], i);
            }
            return sequence;
        }

        [Fact]
        public void TasksOfATreeActOnTheSceneAndTheTreeReturnsTheirStatus()
        {
            Engine.Reset();
            var door = new GameObject("Door");
            // Clamping 12.5 to [0, 10] gives 10, and the third child compares that same shared
            // variable with 10, so the sequence succeeds only if the clamp wrote its result back.
            var clamped = SharedFloat.FromFloat(12.5f);
            BehaviorTree tree = NewTree("Tree", Sequence(
                new SetGameObjectActive { TargetObject = SharedGameObject.FromGameObject(door), IsActive = SharedBool.FromBool(false) },
                new ClampFloat { ClampedFloat = clamped, MinFloat = SharedFloat.FromFloat(0f), MaxFloat = SharedFloat.FromFloat(10f) },
                new SharedFloatEqualsCondition { FirstVariable = clamped, SecondVariable = SharedFloat.FromFloat(10f) }));

            // Two frames are enough for the whole three-step sequence to finish, or the status
            // check fails.
            Engine.RunFrames(2);

            Assert.Equal(TaskStatus.Success, tree.ExecutionStatus);
            Assert.False(door.activeSelf);
            Assert.Equal(10f, clamped.Value);
        }

        [Fact]
        public void LogFormatWithNoArgumentLogsItsTextAndSucceeds()
        {
            Engine.Reset();
            BehaviorTree tree = NewTree("Log", new LogFormat2 { Format = SharedString.FromString("the guard wakes"), IsError = SharedBool.FromBool(false) });
            Engine.RunFrames(2);
            Assert.Equal(TaskStatus.Success, tree.ExecutionStatus);
        }

        /// <summary>Counts its runs; the status it returns is set by the test.</summary>
        private sealed class CountingTask : Action
        {
            public int Runs;
            public TaskStatus Result = TaskStatus.Success;

            public override TaskStatus OnUpdate()
            {
                Runs++;
                return Result;
            }
        }

        [Fact]
        public void RandomSequenceRunsEveryChildOnceAndStopsAtAFailure()
        {
            Engine.Reset();
            var children = new[] { new CountingTask(), new CountingTask(), new CountingTask() };
            // A fixed seed of 7 makes the shuffle repeatable; because all three children succeed,
            // each one runs exactly once.
            var random = new RandomSequenceTask { UseSeed = true, RandomSeed = 7 };
            for (int i = 0; i < children.Length; i++)
            {
                random.AddChild(children[i], i);
            }
            BehaviorTree tree = NewTree("Random", random);
            Engine.RunFrames(2);
            Assert.Equal(TaskStatus.Success, tree.ExecutionStatus);
            Assert.All(children, c => Assert.Equal(1, c.Runs));

            Engine.Reset();
            var failing = new[] { new CountingTask { Result = TaskStatus.Failure }, new CountingTask { Result = TaskStatus.Failure } };
            random = new RandomSequenceTask { UseSeed = true, RandomSeed = 7 };
            random.AddChild(failing[0], 0);
            random.AddChild(failing[1], 1);
            tree = NewTree("Random", random);
            Engine.RunFrames(2);
            Assert.Equal(TaskStatus.Failure, tree.ExecutionStatus);
            // Whichever child the seeded shuffle puts first fails and ends the sequence, so the
            // combined count is 1 whichever child that is.
            Assert.Equal(1, failing[0].Runs + failing[1].Runs);
        }

        [Fact]
        public void StartedTreeIsWaitedForUntilAnotherTaskStopsIt()
        {
            Engine.Reset();
            // Two trees share one object, guard in group 0 and other in group 1, and neither
            // starts by itself; the starter targets group 1, so only other starts and guard stays
            // Inactive.
            BehaviorTree guard = NewTree("Guard", new AlwaysRunning(), startWhenEnabled: false);
            var other = guard.gameObject.AddComponent<BehaviorTree>();
            other.StartWhenEnabled = false;
            other.Group = 1;
            other.RootTask = new AlwaysRunning();
            var target = SharedGameObject.FromGameObject(guard.gameObject);

            // With WaitForCompletion set, the starter stays Running for as long as the tree it
            // started runs, and an AlwaysRunning root never finishes on its own.
            BehaviorTree starter = NewTree("Starter", new StartBehaviorTreeTask
            {
                TargetGameObject = target, BehaviorGroup = SharedInt.FromInt(1),
                WaitForCompletion = SharedBool.FromBool(true), SyncVariables = SharedBool.FromBool(false)
            });
            Engine.RunFrames(3);
            Assert.Equal(TaskStatus.Running, starter.ExecutionStatus);
            Assert.Equal(TaskStatus.Running, other.ExecutionStatus);
            Assert.Equal(TaskStatus.Inactive, guard.ExecutionStatus);

            // With PauseOnly false, the stopper fully stops the group 1 tree, which lets the
            // waiting starter end in Success.
            BehaviorTree stopper = NewTree("Stopper", new StopBehaviorTreeTask
            {
                TargetGameObject = target, BehaviorGroup = SharedInt.FromInt(1), PauseOnly = SharedBool.FromBool(false)
            });
            Engine.RunFrames(3);
            Assert.Equal(TaskStatus.Success, stopper.ExecutionStatus);
            Assert.Equal(TaskStatus.Success, starter.ExecutionStatus);
        }

        [Fact]
        public void StartingATreeOnAnObjectWithoutOneFails()
        {
            Engine.Reset();
            var empty = new GameObject("Empty");
            // The target object has no BehaviorTree at all, so the start task has nothing to start
            // and reports Failure.
            BehaviorTree starter = NewTree("Starter", new StartBehaviorTreeTask
            {
                TargetGameObject = SharedGameObject.FromGameObject(empty), BehaviorGroup = SharedInt.FromInt(0),
                SyncVariables = SharedBool.FromBool(false)
            });
            Engine.RunFrames(2);
            Assert.Equal(TaskStatus.Failure, starter.ExecutionStatus);
        }
    

        [Fact]
        public void TaskWithoutATargetObjectActsOnTheTreesOwnObject()
        {
            Engine.Reset();
            // A null TargetObject makes the task act on the object that carries the tree, so the
            // tree's own object ends up deactivated.
            BehaviorTree tree = NewTree("Tree", new SetGameObjectActive
            {
                TargetObject = SharedGameObject.FromGameObject(null), IsActive = SharedBool.FromBool(false)
            });
            Engine.RunFrames(2);
            Assert.False(tree.gameObject.activeSelf);
        }
    }
}
