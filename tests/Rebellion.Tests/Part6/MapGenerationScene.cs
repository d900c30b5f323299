using Rebellion.AssetBundles;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>
    /// The example's Game scene in a new run (GameController with the hero, MapSystem with the
    /// "chaptertest" chapter configs) and chapter 2's bundle, as GameController.LoadChapter loads
    /// a chapter's bundle; chapters are then loaded again through its MapSystem.
    /// </summary>
    internal static class MapGenerationScene
    {
        public static MapSystem Fresh()
        {
            GameSceneSetup.NewRun();
            bool loaded = false;
            AssetBundleManager.LoadBundleAndCache("chapter_2").Done(_ => loaded = true);
            Engine.RunUntil(() => loaded, 30);
            return MapSystem.Instance2;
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
