using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>Engine state, config and bullet prefabs that the part-5 tests share.</summary>
    internal static class Part5World
    {
        public static void Reset()
        {
            P3Setup.Fresh();
            ConfigManager.Instance.Load();
            if (ModuleLocator.Get<Audio>() == null)
            {
                // The scene's audio object: the sound manager plays through it.
                var audio = new GameObject("Audio");
                new GameObject("Music").AddComponent<AudioSource>().transform.SetParent(audio.transform, false);
                new GameObject("Effect").AddComponent<AudioSource>().transform.SetParent(audio.transform, false);
                audio.AddComponent<Audio>();
            }
            Root = new GameObject("Units").transform;
            Singleton<UnitSpawnRoot>.Instance.SetRoot(Root);
            // The bullets and the hit effect come from src/Resources.
            GameSceneSetup.RefreshPools();
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("bullet");
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("weapon");
            Engine.RunFrames(2);
        }

        public static Transform Root;

        public static List<BulletCmp> LiveBullets()
        {
            var list = new List<BulletCmp>();
            foreach (Transform child in Root)
            {
                if (child.gameObject.activeSelf && child.GetComponent<BulletCmp>())
                {
                    list.Add(child.GetComponent<BulletCmp>());
                }
            }
            return list;
        }
    }
}
