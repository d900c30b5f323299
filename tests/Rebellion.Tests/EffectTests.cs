using Rebellion.AssetBundles;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// An effect that code spawns from its pool plays for its particle system's duration, then goes back to the pool.
    /// </summary>
    [Collection("Engine")]
    public class EffectTests
    {
        [Fact]
        public void AHitEffectPlaysForItsDurationThenGoesBackToItsPoolAndReplaysWhenSpawnedAgain()
        {
            GameRun.Run();
            // As BulletExplosionCmp shows a hit: weapon/BulletHitCreepEffect of src/Resources from its pool, played once.
            const string path = "weapon/BulletHitCreepEffect";
            GameObject first = AssetBundleManager.GetRecycledGameObject(path, true);
            first.GetComponent<ParticleEffect>().Play(false);

            // Its particle system lasts half a second.
            Engine.RunFrames(27);
            Assert.True(first.activeSelf);
            Engine.RunFrames(6);
            Assert.False(first.activeSelf);
            Assert.False(first == null);

            GameObject second = AssetBundleManager.GetRecycledGameObject(path, true);
            Assert.Same(first, second);
            second.GetComponent<ParticleEffect>().Play(false);
            Engine.RunFrames(27);
            Assert.True(second.activeSelf);
            Engine.RunFrames(6);
            Assert.False(second.activeSelf);
        }

        [Fact]
        public void GhostKnifeRingSpreadsItsKnivesSpinsThemAndRescalesTheRing()
        {
            GameRun.Run();
            // The ring's root is built in code as the scientist boss builds its "FlyKnife1"; its knives are the mirror
            // bullets 16119 that it spawns from their row's prefab.
            var ring = new GameObject("FlyKnife1").AddComponent<GhostKnife>();
            ring.childRandomPos = false;
            ring.RotationSpeed = 90f;
            string prefab = ConfigManager.Instance.GetBulletData(16119).Prefab;
            var knives = new System.Collections.Generic.List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                knives.Add(Singleton<UnitSpawnRoot>.Instance.SpawnUnit(prefab, 16119, UnitKind.Creep, Vector3.zero).gameObject);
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
            Engine.RunFrames(60);
            Assert.True(Vector3.Distance(new Vector3(0f, 2f, 0f), knives[0].transform.position) < 1e-2f);

            ring.SetRadius(3f);
            Assert.True(Vector3.Distance(new Vector3(0f, 3f, 0f), knives[0].transform.position) < 1e-2f);
        }
    }
}
