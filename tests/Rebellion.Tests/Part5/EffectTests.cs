using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// An Effect plays its Spine animation and, when it completes, goes back to its pool or is destroyed.
    /// </summary>
    [Collection("Engine")]
    public class EffectTests
    {
        private static GameObject NewEffectPrefab(string name, bool recycled)
        {
            Engine.Reset();
            GameObject prefab = Engine.CreatePrefab(name);
            prefab.AddComponent<SkeletonAnimation>();
            var effect = prefab.AddComponent<Effect>();
            effect.EffectName = "hit";
            effect.Recycled = recycled;
            return prefab;
        }

        [Fact]
        public void PooledEffectPlaysOnceThenReturnsToItsBinAndReplaysWhenSpawnedAgain()
        {
            GameObject prefab = NewEffectPrefab("HitEffect", recycled: true);
            var bin = new TrashManRecycleBin(prefab, "Part5HitEffect");
            TrashMan.manageRecycleBin(bin);

            GameObject first = TrashMan.spawn(prefab);
            Engine.RunFrames(2);
            Assert.Equal("hit", first.GetComponent<SkeletonAnimation>().state.GetCurrent(0).Animation.Name);
            Assert.True(first.activeSelf);

            // The stand-in's animations last one second.
            Engine.RunFrames(60);
            Assert.False(first.activeSelf);
            Assert.False(first == null);
            Assert.Equal(1, bin.InactiveCount);

            GameObject second = TrashMan.spawn(prefab);
            Assert.Same(first, second);
            Engine.RunFrames(30);
            Assert.True(second.activeSelf);
            Engine.RunFrames(35);
            Assert.False(second.activeSelf);
        }

        [Fact]
        public void UnpooledEffectIsDestroyedWhenItsAnimationCompletes()
        {
            GameObject prefab = NewEffectPrefab("Smoke", recycled: false);
            GameObject smoke = Object.Instantiate(prefab);
            Engine.RunFrames(30);
            Assert.False(smoke == null);
            Engine.RunFrames(35);
            Assert.True(smoke == null);
        }
    }
}
