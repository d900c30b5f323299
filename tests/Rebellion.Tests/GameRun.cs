using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>A new run of the example's Game scene that the bullet, weapon, move, danmaku and effect tests play in, and the units it spawns from src/Resources.</summary>
    internal static class GameRun
    {
        /// <summary>
        /// A fresh engine with the tables, the bullet and weapon bundles and a bullet root, for the bullet-move tests.
        /// The Audio object stands for the Game scene's, which the sound manager plays through.
        /// </summary>
        public static void Reset()
        {
            EngineSetup.Fresh();
            ConfigManager.Instance.Load();
            if (ModuleLocator.Get<Audio>() == null)
            {
                var audio = new GameObject("Audio");
                new GameObject("Music").AddComponent<AudioSource>().transform.SetParent(audio.transform, false);
                new GameObject("Effect").AddComponent<AudioSource>().transform.SetParent(audio.transform, false);
                audio.AddComponent<Audio>();
            }
            Root = new GameObject("Units").transform;
            Singleton<UnitSpawnRoot>.Instance.SetRoot(Root);
            GameSceneSetup.RefreshPools();
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("bullet");
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("weapon");
            Engine.RunFrames(2);
        }

        /// <summary>A new run (GameSceneSetup.NewRun): the hero in the first room, the scene's bullet root and pools.</summary>
        public static void Run()
        {
            GameSceneSetup.NewRun();
            Root = Singleton<UnitSpawnRoot>.Instance.GetRoot();
        }
        public static Transform Root;


        /// <summary>The run's hero, spawned by GameController from its heroes.json row (hero/hero_1).</summary>
        public static UnitController Hero => GameController.Instance.HeroEntity.GetController();

        /// <summary>A creep of creeps.json placed as UnitSpawnMgr.SpawnUnit places it, by its prefab through UnitSpawner.</summary>
        public static UnitController Creep(int id, Vector3 position, UnitKind team = UnitKind.Creep)
        {
            return Singleton<UnitSpawner>.Instance.SpawnUnit(ConfigManager.Instance.GetCreepData(id).Prefab, id, team, position);
        }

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
