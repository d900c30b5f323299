using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rebellion.Danmaku;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>
    /// The boss prefabs as a boss room holds them: the boss object (its controller, unit, shared
    /// health and death) with its organ children (organ unit, hurt and death components, Spine
    /// model, shield, danmaku emitters), and the bullet prefabs their abilities fire.
    /// </summary>
    internal static class BossScene
    {
        /// <summary>
        /// A new run in the Game scene (GameSceneSetup.NewRun: the hero spawned into
        /// GameController, chapter 1-0 built) with the bullet prefab of the boss's rings. Returns
        /// the room the hero is in.
        /// </summary>
        public static Room NewRun()
        {
            GameSceneSetup.NewRun();
            RegisterBullets(16136);
            return MapSystem.Instance2.Maps.CurrentRoom;
        }

        /// <summary>The bee boss placed in the room as MapSystem.SpawnBoss places a chapter's boss.</summary>
        public static BeeBossController SpawnBee(Vector3 position, int health = 600)
        {
            var boss = Spawn<BeeBossController>(BeeBossPrefab(health), position);
            Engine.RunFrames(10);
            return boss;
        }

        /// <summary>A boss placed in the current room as MapSystem.SpawnBoss places a chapter's boss (no frame run yet).</summary>
        internal static T Spawn<T>(GameObject prefab, Vector3 position) where T : BossController
        {
            var boss = Object.Instantiate(prefab).GetComponent<T>();
            boss.transform.parent = MapSystem.Instance2.MapParent.transform;
            boss.transform.position = position;
            Room room = MapSystem.Instance2.Maps.CurrentRoom;
            room.Boss = boss;
            boss.Map = room;
            boss.InitSettings();
            return boss;
        }

        /// <summary>
        /// The hero meets the boss as GameController has it on entering a boss room
        /// (UnitSpawnMgr.SpawnBoss: the camera pans to it, it wakes, its organs can be hurt).
        /// </summary>
        public static void Meet(BossController boss)
        {
            UnitSpawnMgr.Instance.SpawnBoss();
            Engine.RunUntil(() => boss.IsAwake, 300);
            Engine.RunFrames(1);
        }

        /// <summary>The boss's bullets in flight.</summary>
        public static int LiveBullets()
        {
            int count = 0;
            foreach (BulletCmp bullet in Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>())
                if (bullet.gameObject.activeSelf && bullet.Controller.Data.Team == UnitKind.Creep)
                    count++;
            return count;
        }

        /// <summary>The bee boss: one body organ with 13 abilities and eight danmaku emitters.</summary>
        public static GameObject BeeBossPrefab(int health = 600)
        {
            // The volley's bullets orbit the body that they are parented to as they fly.
            RegisterBullet(Part5World.BulletPrefab("Bullet16075")).AddComponent<CircularMove>();
            RegisterBullets(16067);
            AssetBundles.AssetBundleManager.LoadBundleAndCache("bullet");
            // The effect shown where the boss dies.
            GameObject deathEffect = Engine.CreatePrefab("BossDeathEffect");
            deathEffect.AddComponent<ParticleSystem>();
            deathEffect.AddComponent<ParticleEffect>();
            Engine.RegisterAsset("boss/BossDeathEffect", deathEffect);
            AssetBundles.AssetBundleManager.LoadBundleAndCache("boss");

            GameObject prefab = BossPrefab("BeeBoss", health);
            Controller<BeeBossController>(prefab, 50001, "boss_bee").MoveSpace = new Rect(-8f, -5f, 16f, 10f);
            GameObject body = Organ(prefab, "Body", "idle", "move", "wudi", "attack1", "attack2", "attack3", "attack4", "attack6");
            body.AddComponent<Rigidbody2D>();
            Shield(body);
            Danmakus(body, Enumerable.Range(0, 8).Select(i => new DanmakuConfig
            {
                // Emitters 2, 3, 5 and 7 aim at the hero; the others fire rings.
                DanmakuName = i == 2 || i == 3 || i == 5 || i == 7 ? "bee_aimed" : "bee_ring",
                Center = Child(body, "Danmaku" + i).transform
            }));
            body.AddComponent<BeeBossBodyController>().Id = 50001;
            return prefab;
        }

        /// <summary>Registers a bullet prefab under its name in the bullet bundle; returns it.</summary>
        internal static GameObject RegisterBullet(GameObject prefab)
        {
            Engine.RegisterAsset("bullet/" + prefab.name, prefab);
            return prefab;
        }

        /// <summary>Registers a plain (linear) bullet prefab for each id.</summary>
        internal static void RegisterBullets(params int[] ids)
        {
            foreach (int id in ids)
                RegisterBullet(Part5World.BulletPrefab("Bullet" + id));
        }

        /// <summary>A boss prefab with its unit: a boss of the creep team with the given health.</summary>
        internal static GameObject BossPrefab(string name, int health = 600)
        {
            GameObject prefab = Engine.CreatePrefab(name);
            prefab.AddComponent<UnitController>();
            var unit = prefab.AddComponent<BossUnitCmp>();
            unit.Type = UnitKind2.Boss;
            unit.Team = UnitKind.Creep;
            unit.Health = health;
            return prefab;
        }

        /// <summary>The boss's controller on its prefab, with its id and name.</summary>
        internal static T Controller<T>(GameObject prefab, int id, string name) where T : BossController
        {
            var boss = prefab.AddComponent<T>();
            boss.Id = id;
            boss.Name = name;
            return boss;
        }

        /// <summary>The organ's shield child (sprite, collider) and its shield component.</summary>
        internal static void Shield(GameObject organ)
        {
            GameObject shield = Child(organ, "Shield");
            shield.AddComponent<SpriteRenderer>();
            shield.AddComponent<CircleCollider2D>();
            shield.AddComponent<Shield>();
            organ.AddComponent<ShieldCmp>();
        }

        /// <summary>A creep-team danmaku component on the owner with the given emitters.</summary>
        internal static void Danmakus(GameObject owner, IEnumerable<DanmakuConfig> danmakus)
        {
            var danmaku = owner.AddComponent<DanmakuCmp>();
            danmaku.Team = UnitKind.Creep;
            danmaku.Danmakus = danmakus.ToList();
        }

        /// <summary>A creep-team danmaku component with count emitters of the named danmaku, all at the owner.</summary>
        internal static void Danmakus(GameObject owner, int count, string name) =>
            Danmakus(owner, Enumerable.Range(0, count).Select(_ => new DanmakuConfig { DanmakuName = name, Center = owner.transform }));

        /// <summary>A new prefab object under the parent.</summary>
        internal static GameObject Child(GameObject parent, string name)
        {
            GameObject child = Engine.CreatePrefab(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// An organ child: its unit (creep team), the body collider under "Model/Body" and a Spine
        /// model that knows the named animations.
        /// </summary>
        internal static GameObject Organ(GameObject boss, string name, params string[] animations)
        {
            GameObject organ = Child(boss, name);
            var unit = organ.AddComponent<BossOrganUnitCmp>();
            unit.Type = UnitKind2.BossOrgan;
            unit.Team = UnitKind.Creep;
            GameObject model = Child(organ, "Model");
            GameObject bodyCollider = Child(model, "Body");
            bodyCollider.layer = GameLayers.BodyLayer;
            bodyCollider.AddComponent<BoxCollider2D>();
            model.AddComponent<MeshRenderer>();
            model.AddComponent<Spine.Unity.SkeletonAnimation>();
            typeof(AnimationController).GetField("AnimationDefList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(
                model.AddComponent<AnimationController>(), animations.Select(n => new AnimationController.AnimationDef { name = n }).ToList());
            var spine = organ.AddComponent<ModelSpineCmp>();
            // The organ has no spawn or death effect prefab.
            spine.SpawnAnimationName = "";
            spine.DeathAnimationName = "";
            return organ;
        }
    }
}
