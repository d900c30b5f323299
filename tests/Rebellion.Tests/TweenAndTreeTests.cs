/*
 * Two tests. One drives the Game scene's ProgressBarUI through Show and Hide and reads the fade
 * from its CanvasGroup alpha. The other runs a three-step Behavior Designer sequence through
 * RunSequence and checks its status, its end events and the shared ints it writes. Being in the
 * Engine collection, xUnit does not run them in parallel with that collection's other tests.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Jobs of first-commit callers that run on the DOTween and Behavior Designer stand-ins.
    /// </summary>
    [Collection("Engine")]
    public class TweenAndTreeTests
    {
        [Fact]
        public void TheRunsProgressBarFadesInAndOutAndShowingAgainCancelsAPendingHide()
        {
            try
            {
                // The Game scene's progress bar dialog, as StatueCmp finds it.
                GameSceneSetup.NewRun();
                ProgressBarUI bar = Singleton<DialogManager>.Instance.Find<ProgressBarUI>();
                var group = bar.GetComponent<CanvasGroup>();

                // Show, let 21 frames pass, then Hide and show again only 6 frames into the
                // fade-out. The second Show must cancel the pending hide, so 30 frames later the
                // bar is still active at full alpha.
                bar.Show(Vector3.one);
                Engine.RunFrames(21);
                bar.Hide();
                Engine.RunFrames(6);
                bar.Show(Vector3.zero);
                Engine.RunFrames(30);
                Assert.True(bar.gameObject.activeSelf);
                Assert.Equal(1f, group.alpha);

                // An uninterrupted Hide reaches alpha 0 within 21 frames and deactivates the bar.
                bar.Hide();
                Engine.RunFrames(21);
                Assert.Equal(0f, group.alpha);
                Assert.False(bar.gameObject.activeSelf);

                // From hidden, alpha is partway after 9 frames and full by frame 21, so the
                // fade-in takes more than 9 frames and at most 21.
                bar.Show(Vector3.one);
                Engine.RunFrames(9);
                Assert.InRange(group.alpha, 0.05f, 0.95f);
                Engine.RunFrames(12);
                Assert.Equal(1f, group.alpha);
            }
            finally
            {
                // Ending the scene in finally keeps a failed assertion from leaving the run's
                // state to later tests.
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// Builds a fresh sequence whose children set `set` to 5, test that `set` equals expected,
        /// then set `after` to 9. It runs the sequence on a new BehaviorTree for 3 frames and
        /// returns the tree's status and how often OnBehaviorEnd fired. With expected 5 the
        /// condition passes and after becomes 9; with 6 the second child fails, so the third never
        /// runs.
        /// </summary>
        private static (TaskStatus status, int ends) RunSequence(int expected, SharedInt set, SharedInt after)
        {
            Engine.Reset();
            var sequence = new SequenceTask();
            sequence.AddChild(new SetSharedIntValue { ValueToSet = SharedInt.FromInt(5), TargetVariable = set }, 0);
            sequence.AddChild(new SharedIntEqualsCondition { FirstVariable = set, SecondVariable = SharedInt.FromInt(expected) }, 1);
            sequence.AddChild(new SetSharedIntValue { ValueToSet = SharedInt.FromInt(9), TargetVariable = after }, 2);
            var tree = new GameObject("Tree").AddComponent<BehaviorTree>();
            tree.RootTask = sequence;
            int ends = 0;
            tree.OnBehaviorEnd += () => ends++;
            Engine.RunFrames(3);
            return (tree.ExecutionStatus, ends);
        }

        [Fact]
        public void SequenceRunsChildrenInOrderAndStopsAtTheFirstFailure()
        {
            var set = SharedInt.FromInt(0);
            var after = SharedInt.FromInt(0);
            var passed = RunSequence(5, set, after);
            Assert.Equal(TaskStatus.Success, passed.status);
            Assert.Equal(1, passed.ends);
            Assert.Equal(9, after.Value);

            // New shared ints for the second run, so after's 0 can only mean the third child never
            // ran, not a value left from the first run.
            set = SharedInt.FromInt(0);
            after = SharedInt.FromInt(0);
            var failed = RunSequence(6, set, after);
            Assert.Equal(TaskStatus.Failure, failed.status);
            Assert.Equal(5, set.Value);
            Assert.Equal(0, after.Value);
        }
    }
}
