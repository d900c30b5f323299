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
    

        [Fact]
        public void GhostKnifeRingSpreadsItsKnivesSpinsThemAndRescalesTheRing()
        {
            Engine.Reset();
            Engine.FrameTime = 0.0625f;
            var ring = new GameObject("Knives").AddComponent<GhostKnife>();
            ring.childRandomPos = false;
            ring.RotationSpeed = 90f;
            var knives = new System.Collections.Generic.List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                knives.Add(new GameObject("Knife" + i));
            }

            ring.SetRadius(2f, knives);
            // From +x: 0, +90, -90 and 180 degrees.
            Assert.Equal(new Vector3(2f, 0f, 0f), knives[0].transform.position);
            Assert.True(Vector3.Distance(new Vector3(0f, 2f, 0f), knives[1].transform.position) < 1e-4f);
            Assert.All(knives, k => Assert.Same(ring.transform, k.transform.parent));

            // The same radius again changes nothing.
            knives[0].transform.localPosition = new Vector3(5f, 0f, 0f);
            ring.SetRadius(2f, knives);
            Assert.Equal(5f, knives[0].transform.localPosition.x);
            knives[0].transform.localPosition = new Vector3(2f, 0f, 0f);

            // A quarter turn in one second carries the first knife from +x to +y.
            Engine.RunFrames(16);
            Assert.True(Vector3.Distance(new Vector3(0f, 2f, 0f), knives[0].transform.position) < 1e-3f);

            ring.SetRadius(3f);
            Assert.True(Vector3.Distance(new Vector3(0f, 3f, 0f), knives[0].transform.position) < 1e-3f);
        }

        [Fact]
        public void UnpooledSkeletonEffectPlaysForItsDurationThenIsDestroyed()
        {
            Engine.Reset();
            var go = new GameObject("Smoke");
            var skeleton = go.AddComponent<SkeletonAnimation>();
            var effect = go.AddComponent<SkeletonEffect>();
            effect.EffectName = "puff";
            effect.Recycled = false;
            Engine.RunFrames(1);

            effect.Play(false, 0.5f);

            Assert.Equal("puff", skeleton.state.GetCurrent(0).Animation.Name);
            Engine.RunFrames(27);
            Assert.False(go == null);
            Engine.RunFrames(6);
            Assert.True(go == null);
        }
    }
}
