using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rebellion.Item;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>
    /// A battle scene for the combat tests: the data folder, a reset engine, the loaded config
    /// tables, the start's Audio and GameController, the battle UI pieces that a hit reaches, and
    /// creeps and heroes built as their prefabs hold them.
    /// </summary>
    internal static class BattleScene
    {
        public static void Fresh([CallerFilePath] string callerPath = "")
        {
            EngineSetup.Fresh(callerPath);
            // Instance ids start again after a reset: drop the units of earlier tests.
            var registry = Singleton<InstanceIdRegistry>.Instance;
            foreach (var entry in System.Linq.Enumerable.ToList(registry))
                registry.RemoveItem(entry.Key);
            ConfigManager.Instance.Load();
            // The start scene's Audio object, which the sound manager reads (effects stay off).
            if (ModuleLocator.Get<Audio>() == null)
            {
                var audio = new GameObject("Audio");
                audio.SetActive(false);
                new GameObject("Music").transform.SetParent(audio.transform, false);
                audio.transform.Find("Music").gameObject.AddComponent<AudioSource>();
                new GameObject("Effect").transform.SetParent(audio.transform, false);
                audio.transform.Find("Effect").gameObject.AddComponent<AudioSource>();
                audio.AddComponent<Audio>();
                audio.SetActive(true);
            }
            // The start: GameManager opens the database and registers the game modules (those of
            // an earlier start go first; its database is left open for background saves that may
            // still run); the battle scene's GameController comes after it.
            EngineSetup.UnregisterGameModules();
            var manager = GameManager.Instance;
            Engine.RunUntil(() => manager.IsInitFinished, 60);
            new GameObject("GameController").AddComponent<GameController>();
            // The battle UI's damage numbers (the pooled "ui/DamageDisplay" of src/Resources) and the battle camera.
            GameSceneSetup.RefreshPools();
            new GameObject("DamageDisplayManager").AddComponent<DamageDisplayManager>();
            // The content bundles that the Loading scene loads and the units' parts come from (weapons, their icons, bullets).
            foreach (string bundle in new[] { "common", "weapon", "weapon_icon", "bullet", "hero", "creep", "ui", "buff_icon" })
                Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache(bundle);
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraController>();
        }

        /// <summary>
        /// A creep from its prefab (creep/slime: CreepCmp, the melee AI, a Spine model and a sword holder), placed and
        /// set up as the spawner does.
        /// </summary>
        public static UnitController SpawnCreep(Vector3 position, UnitKind team = UnitKind.Creep, int id = 1001)
        {
            var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("creep/slime"), position, Quaternion.identity);
            go.GetComponent<CreepCmp>().SetUnit(id, team);
            return go.GetComponent<UnitController>();
        }

        /// <summary>
        /// A hero from its prefab (heroes.json's Prefab), placed and set up as the spawner does.
        /// </summary>
        public static UnitController SpawnHero(Vector3 position, int id = 10001)
        {
            // The player owns this hero (the login's hero list).
            var player = ModuleLocator.Get<PlayerData>();
            if (player.FindHeroById(id) == null)
                player.Heroes.Add(new HeroData2 { HeroIdText = id.ToString(), Level = 1 });
            var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(ConfigManager.Instance.GetHeroData(id).Prefab), position, Quaternion.identity);
            go.GetComponent<HeroCmp>().SetUnit(id, UnitKind.Hero);
            return go.GetComponent<UnitController>();
        }
    }
}
