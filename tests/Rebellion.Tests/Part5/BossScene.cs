using System.Collections.Generic;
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
            Engine.RegisterAsset("bullet/Bullet16136", Part5World.BulletPrefab("Bullet16136"));
            return MapSystem.Instance2.Maps.CurrentRoom;
        }

        /// <summary>The bee boss placed in the room as MapSystem.SpawnBoss places a chapter's boss.</summary>
        public static BeeBossController SpawnBee(Vector3 position, int health = 600)
        {
            var boss = Object.Instantiate(BeeBossPrefab(health)).GetComponent<BeeBossController>();
            boss.transform.parent = MapSystem.Instance2.MapParent.transform;
            boss.transform.position = position;
            Room room = MapSystem.Instance2.Maps.CurrentRoom;
            room.Boss = boss;
            boss.Map = room;
            boss.InitSettings();
            Engine.RunFrames(10);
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
            GameObject volley = Part5World.BulletPrefab("Bullet16075");
            volley.AddComponent<CircularMove>();
            Engine.RegisterAsset("bullet/Bullet16075", volley);
            Engine.RegisterAsset("bullet/Bullet16067", Part5World.BulletPrefab("Bullet16067"));
            AssetBundles.AssetBundleManager.LoadBundleAndCache("bullet");
            // The effect shown where the boss dies.
            GameObject deathEffect = Engine.CreatePrefab("BossDeathEffect");
            deathEffect.AddComponent<ParticleSystem>();
            deathEffect.AddComponent<ParticleEffect>();
            Engine.RegisterAsset("boss/BossDeathEffect", deathEffect);
            AssetBundles.AssetBundleManager.LoadBundleAndCache("boss");

            GameObject prefab = Engine.CreatePrefab("BeeBoss");
            prefab.AddComponent<UnitController>();
            var unit = prefab.AddComponent<BossUnitCmp>();
            unit.Type = UnitKind2.Boss;
            unit.Team = UnitKind.Creep;
            unit.Health = health;
            var boss = prefab.AddComponent<BeeBossController>();
            boss.Id = 50001;
            boss.Name = "boss_bee";
            boss.MoveSpace = new Rect(-8f, -5f, 16f, 10f);

            GameObject body = Organ(prefab, "Body", "idle", "move", "wudi", "attack1", "attack2", "attack3", "attack4", "attack6");
            body.AddComponent<Rigidbody2D>();
            var shield = Engine.CreatePrefab("Shield");
            shield.transform.SetParent(body.transform, false);
            shield.AddComponent<SpriteRenderer>();
            shield.AddComponent<CircleCollider2D>();
            shield.AddComponent<Shield>();
            body.AddComponent<ShieldCmp>();
            var danmaku = body.AddComponent<DanmakuCmp>();
            danmaku.Team = UnitKind.Creep;
            danmaku.Danmakus = new List<DanmakuConfig>();
            for (int i = 0; i < 8; i++)
            {
                var center = Engine.CreatePrefab("Danmaku" + i);
                center.transform.SetParent(body.transform, false);
                // Emitters 2, 3, 5 and 7 aim at the hero; the others fire rings.
                string name = i == 2 || i == 3 || i == 5 || i == 7 ? "bee_aimed" : "bee_ring";
                danmaku.Danmakus.Add(new DanmakuConfig { DanmakuName = name, Center = center.transform });
            }
            body.AddComponent<BeeBossBodyController>().Id = 50001;
            return prefab;
        }

        /// <summary>
        /// An organ child: its unit (creep team), the body collider under "Model/Body" and a Spine
        /// model that knows the named animations.
        /// </summary>
        private static GameObject Organ(GameObject boss, string name, params string[] animations)
        {
            var organ = Engine.CreatePrefab(name);
            organ.transform.SetParent(boss.transform, false);
            var unit = organ.AddComponent<BossOrganUnitCmp>();
            unit.Type = UnitKind2.BossOrgan;
            unit.Team = UnitKind.Creep;
            var model = Engine.CreatePrefab("Model");
            model.transform.SetParent(organ.transform, false);
            var bodyCollider = Engine.CreatePrefab("Body");
            bodyCollider.layer = GameLayers.BodyLayer;
            bodyCollider.transform.SetParent(model.transform, false);
            bodyCollider.AddComponent<BoxCollider2D>();
            model.AddComponent<MeshRenderer>();
            model.AddComponent<Spine.Unity.SkeletonAnimation>();
            var animation = model.AddComponent<AnimationController>();
            var defs = new List<AnimationController.AnimationDef>();
            foreach (string animationName in animations)
                defs.Add(new AnimationController.AnimationDef { name = animationName });
            typeof(AnimationController).GetField("AnimationDefList", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(animation, defs);
            var spine = organ.AddComponent<ModelSpineCmp>();
            // The organ has no spawn or death effect prefab.
            spine.SpawnAnimationName = "";
            spine.DeathAnimationName = "";
            return organ;
        }
    }
}
