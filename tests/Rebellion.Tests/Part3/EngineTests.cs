using System.Collections.Generic;
using Rebellion.AssetBundles;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    public class P3Host : MonoBehaviour, ScriptHost
    {
    }

    [Collection("Engine")]
    public class EngineTests
    {
        [Fact]
        public void TrashManReusesDespawnedInstancesAndDestroysOthers()
        {
            P3Setup.Fresh();
            var prefab = Engine.CreatePrefab("P3Spark");
            TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, "p3/spark"));
            var first = TrashMan.spawn(prefab, new Vector3(1, 2, 0), Quaternion.identity);
            Assert.True(first.activeSelf);
            Assert.Equal(new Vector3(1, 2, 0), first.transform.position);
            TrashMan.despawn(first);
            Assert.False(first.activeSelf);
            Assert.Same(first, TrashMan.spawn("p3/spark", Vector3.zero, Quaternion.identity));
            Assert.Same(TrashMan.recycleBinForGameObjectName("p3/spark"), TrashMan.recycleBinForGameObject(first));

            TrashMan.despawnAfterDelay(first, 0.5f);
            Engine.RunFrames(10);
            Assert.True(first.activeSelf);
            Assert.True(Engine.RunUntil(() => !first.activeSelf, 60));

            var loose = new GameObject("P3Loose");
            TrashMan.despawn(loose);
            Engine.Step();
            Assert.True(loose == null);
        }

        [Fact]
        public void AssetBundleManagerLoadsABundleOfTheDataFolder()
        {
            P3Setup.Fresh();
            AssetBundleManager.UnloadBundle(true);
            bool ready = false;
            AssetBundleManager.Initialize().Then(_ => AssetBundleManager.LoadBundleWithDependencies("languages")).Done(_ => ready = true);
            Assert.True(Engine.RunUntil(() => ready, 60));
            var table = AssetBundleManager.LoadAsset<TextAsset>("languages/chs");
            Assert.Contains("button_ok", table.text);
            Assert.Null(AssetBundleManager.LoadAsset<TextAsset>("not_loaded/chs"));

            // A prefab of a loaded bundle is spawned through its recycle bin.
            Engine.RegisterAsset("p3fx/spark", Engine.CreatePrefab("spark"));
            ready = false;
            AssetBundleManager.LoadBundleWithDependencies("p3fx").Done(_ => ready = true);
            Assert.True(Engine.RunUntil(() => ready, 60));
            var spark = AssetBundleManager.GetRecycledGameObject("p3fx/spark");
            Assert.True(spark.activeSelf);
            TrashMan.despawn(spark);
            Assert.Same(spark, AssetBundleManager.GetRecycledGameObject("p3fx/spark"));
        }

        [Fact]
        public void CoroutineHelpersWaitForTheirConditionOrTimeout()
        {
            P3Setup.Fresh();
            var host = new GameObject("P3Host").AddComponent<P3Host>();
            var log = new List<string>();
            bool open = false;
            host.StartCoroutine(host.YieldDelay(0.5f, () => log.Add("delay")));
            host.StartCoroutine(host.YieldWaitUntil(() => open, () => log.Add("until")));
            host.StartCoroutine(host.YieldWaitUntilOrTimeout(0.2f, () => false, () => log.Add("timeout")));
            Engine.RunFrames(20);
            Assert.Equal(new[] { "timeout" }, log);
            open = true;
            Engine.RunFrames(30);
            Assert.Equal(new[] { "timeout", "until", "delay" }, log);
        }
    }
}
