using System.Runtime.CompilerServices;
using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>
    /// The Game scene's map objects on top of the battle scene: the bundles the loading scene
    /// loads for maps, the lighting system and the MapSystem object (its map parent and object
    /// spawner), with the chapter configs loaded as GameController.Start loads them.
    /// </summary>
    internal static class MapGenerationScene
    {
        public static MapSystem Fresh([CallerFilePath] string callerPath = "")
        {
            P4Scene.Fresh(callerPath);
            int loading = 6;
            foreach (string bundle in new[] { "map", "mapconfig", "chapterconfig", "item", "chapter_1", "chapter_2" })
                AssetBundleManager.LoadBundleAndCache(bundle).Done(_ => loading--);
            Engine.RunUntil(() => loading == 0, 30);
            new GameObject("EnvironmentLighting").AddComponent<EnvironmentLightingSystem>();
            var parent = new GameObject("Maps");
            parent.AddComponent<BoxCollider>();
            var go = new GameObject("MapSystem");
            go.SetActive(false);
            var maps = go.AddComponent<MapSystem>();
            maps.MapParent = parent;
            go.AddComponent<MapOjbectsSpawner>();
            go.SetActive(true);
            maps.LoadMapSystemConfig("chaptertest");
            return maps;
        }

        /// <summary>Loads a chapter as GameController.LoadChapter does and runs frames until it is built.</summary>
        public static bool? Load(MapSystem maps, int chapter, int lower, Direction2 entry)
        {
            bool? loaded = null;
            maps.LoadChapter(chapter, lower, entry, -1).Then(result => loaded = result);
            Engine.RunUntil(() => loaded != null, 120);
            return loaded;
        }
    }
}
