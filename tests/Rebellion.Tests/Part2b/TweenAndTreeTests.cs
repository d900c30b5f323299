using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Jobs of first-commit callers that run on the DOTween, Behavior Designer and Spine stand-ins.
    /// </summary>
    [Collection("Engine")]
    public class TweenAndTreeTests
    {
        private static ProgressBarUI NewProgressBar()
        {
            Engine.Reset();
            var go = new GameObject("ProgressBar");
            go.AddComponent<CanvasGroup>();
            new GameObject("Image").transform.SetParent(go.transform, false);
            go.transform.Find("Image").gameObject.AddComponent<Image>();
            return go.AddComponent<ProgressBarUI>();
        }

        [Fact]
        public void ProgressBarFadesInAndHidesAfterFadingOut()
        {
            ProgressBarUI bar = NewProgressBar();
            var group = bar.GetComponent<CanvasGroup>();
            group.alpha = 0f;

            bar.Show(Vector3.one);
            Engine.RunFrames(9);
            Assert.InRange(group.alpha, 0.05f, 0.95f);
            Engine.RunFrames(12);
            Assert.Equal(1f, group.alpha);

            bar.Hide();
            Engine.RunFrames(21);
            Assert.Equal(0f, group.alpha);
            Assert.False(bar.gameObject.activeSelf);
        }

        [Fact]
        public void ShowingAgainCancelsThePendingHide()
        {
            ProgressBarUI bar = NewProgressBar();
            var group = bar.GetComponent<CanvasGroup>();

            bar.Show(Vector3.zero);
            Engine.RunFrames(21);
            bar.Hide();
            Engine.RunFrames(6);
            bar.Show(Vector3.zero);
            Engine.RunFrames(30);

            Assert.True(bar.gameObject.activeSelf);
            Assert.Equal(1f, group.alpha);
        }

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

            set = SharedInt.FromInt(0);
            after = SharedInt.FromInt(0);
            var failed = RunSequence(6, set, after);
            Assert.Equal(TaskStatus.Failure, failed.status);
            Assert.Equal(5, set.Value);
            Assert.Equal(0, after.Value);
        }

        [Fact]
        public void OreBoxOpensOnTheCastEventThenLoopsTheOpeningAnimation()
        {
            Engine.Reset();
            var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            var cast = new SpineEventArgs(0.3f, new Spine.EventData("cast"));
            var timelines = new ItemList<Timeline>();
            timelines.Add(new EventTimeline(cast));
            asset.GetSkeletonData().Data.Animations.Add(new AnimationEntry("open", timelines, 0.5f));
            var go = new GameObject("OreBox");
            var skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = asset;
            skeleton.Initialize(true);
            var box = go.AddComponent<OreChooseBoxCtrl>();
            box.skeletonAnimation = skeleton;
            box.openAnimationName = "open";
            box.openingAnimationName = "opening";
            int opened = 0;
            box.Opened += () => opened++;
            Engine.RunFrames(1);

            box.PlayOpen();
            Engine.RunFrames(15);
            Assert.Equal(0, opened);
            Assert.Equal("open", skeleton.AnimationState.GetCurrent(0).Animation.Name);
            Engine.RunFrames(15);
            Assert.Equal(1, opened);
            Assert.Equal("opening", skeleton.AnimationState.GetCurrent(0).Animation.Name);
        }
    }
}
