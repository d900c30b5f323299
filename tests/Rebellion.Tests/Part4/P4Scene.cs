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
    internal static class P4Scene
    {
        public static void Fresh([CallerFilePath] string callerPath = "")
        {
            P3Setup.Fresh(callerPath);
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
            P3Setup.UnregisterGameModules();
            var manager = GameManager.Instance;
            Engine.RunUntil(() => manager.IsInitFinished, 60);
            new GameObject("GameController").AddComponent<GameController>();
            // The battle UI's damage numbers (the pooled "ui/DamageDisplay" of src/Resources) and the battle camera.
            GameSceneSetup.RefreshPools();
            new GameObject("DamageDisplayManager").AddComponent<DamageDisplayManager>();
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraController>();
        }

        /// <summary>
        /// The creep prefab: CreepCmp (and what it requires), an AiBrain with the melee AI, a
        /// Spine model child and one weapon child; then the spawner's SetUnit.
        /// </summary>
        public static UnitController SpawnCreep(Vector3 position, UnitKind team = UnitKind.Creep, int id = 1001)
        {
            var go = NewUnitObject("creep");
            go.AddComponent<CreepCmp>();
            // This creep has no spawn or death effect prefab.
            go.GetComponent<ModelSpineCmp>().SpawnAnimationName = "";
            go.GetComponent<ModelSpineCmp>().DeathAnimationName = "";
            go.AddComponent<AiBrain>().Text = Resources.Load<TextAsset>("ai/creep_melee");
            go.transform.position = position;
            go.SetActive(true);
            go.GetComponent<CreepCmp>().SetUnit(id, team);
            return go.GetComponent<UnitController>();
        }

        /// <summary>
        /// The hero prefab: HeroCmp (and what it requires) on the same body; then SetUnit.
        /// </summary>
        public static UnitController SpawnHero(Vector3 position, int id = 1)
        {
            // The player owns this hero (the login's hero list).
            var player = ModuleLocator.Get<PlayerData>();
            if (player.FindHeroById(id) == null)
                player.Heroes.Add(new HeroData2 { HeroIdText = id.ToString(), Level = 1 });
            var go = NewUnitObject("hero");
            new GameObject("GunFireLight").transform.SetParent(go.transform, false);
            var model = go.transform.Find("Model").gameObject;
            model.AddComponent<UnityEngine.Rendering.SortingGroup>();
            var leg = new GameObject("Leg");
            leg.transform.SetParent(model.transform, false);
            AddSkeleton(leg);
            new GameObject("Left").transform.SetParent(model.transform, false);
            go.AddComponent<HeroModelSpineCmp>();
            // The hand holds one weapon object that takes each weapon the hero switches to.
            model.AddComponent<SwitchWeapon>().Intrinsic = true;
            go.AddComponent<HeroCmp>();
            go.AddComponent<CritCmp>();
            go.GetComponent<SwitchWeapon>().Intrinsic = true;
            go.GetComponent<ModelSpineCmp>().SpawnAnimationName = "";
            go.GetComponent<ModelSpineCmp>().DeathAnimationName = "";
            go.transform.position = position;
            go.SetActive(true);
            go.GetComponent<HeroCmp>().SetUnit(id, UnitKind.Hero);
            return go.GetComponent<UnitController>();
        }

        /// <summary>
        /// A Spine skeleton with the animations that the unit states play.
        /// </summary>
        private static void AddSkeleton(GameObject model)
        {
            model.AddComponent<Spine.Unity.SkeletonAnimation>();
            var animation = model.AddComponent<AnimationController>();
            typeof(AnimationController).GetField("AnimationDefList", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(animation, new List<AnimationController.AnimationDef>
                {
                    new AnimationController.AnimationDef { name = "idle" },
                    new AnimationController.AnimationDef { name = "run" },
                    new AnimationController.AnimationDef { name = "move" },
                    new AnimationController.AnimationDef { name = "attack" },
                    new AnimationController.AnimationDef { name = "hurt" },
                });
        }

        /// <summary>
        /// An inactive unit object: body collider and rigid body, a Spine model with its body
        /// collider, and one weapon holder.
        /// </summary>
        private static GameObject NewUnitObject(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Rigidbody2D>();
            var model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            var body = new GameObject("Body");
            body.layer = GameLayers.BodyLayer;
            body.transform.SetParent(model.transform, false);
            body.AddComponent<BoxCollider2D>();
            AddSkeleton(model);
            var weapon = new GameObject("weapon");
            weapon.transform.SetParent(model.transform, false);
            weapon.AddComponent<WeaponController>();
            return go;
        }
    }
}
