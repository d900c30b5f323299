using System.Collections.Generic;
using System.Linq;
using Rebellion.Danmaku;
using Rebellion.Item;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The scientist boss met in its room: it summons mirrors round its body and throws them as knives, in turn.</summary>
    [Collection("Engine")]
    public class ScientistBossTests
    {
        [Fact]
        public void TheScientistWakesWithMirrorsThenThrowsThemAndSummonsMoreInTurn()
        {
            try
            {
                Room room = BossScene.NewRun();
                // Placed as MapSystem.SpawnBoss places a chapter's boss.
                var boss = BossScene.Spawn<ScientistBossController>(ScientistPrefab(), room.WorldBounds.center);
                Engine.RunFrames(10);
                var body = boss.Organ(0);
                Assert.True(body.Unit.Controller.Data.HasStatus(UnitState2.DamageImmue));

                // Met, it wakes with three mirrors circling its body, 2 units out; it cannot die before phase 2.
                BossScene.Meet(boss);
                Assert.True(boss.Unit.Controller.HasState(UnitState2.Undead));
                BulletCmp[] mirrors = Mirrors(boss);
                Assert.Equal(3, mirrors.Length);
                Transform center = body.transform.Find("Model/GunRotateCenter");
                Assert.All(mirrors, m => Assert.InRange(Vector2.Distance(m.transform.position, center.position), 1.5f, 2.5f));

                // Its one ability, while the hero lives: it walks to a point within 3 units of the boss, then throws
                // the mirrors; each becomes a knife (a creep or a knife bullet) where its mirror was.
                var animation = body.GetComponentInChildren<AnimationController>();
                Assert.True(Engine.RunUntil(() => animation.GetCurrentTrack(0).Animation.Name == "move", 60));
                Vector3[] at = null;
                Assert.True(Engine.RunUntil(() =>
                {
                    if (mirrors.All(m => m.gameObject.activeSelf)) at = mirrors.Select(m => m.transform.position).ToArray();
                    return mirrors.All(m => !m.gameObject.activeSelf);
                }, 600));
                Assert.InRange(body.transform.localPosition.magnitude, 0f, 3.1f);
                Engine.RunFrames(15);
                Assert.Empty(Mirrors(boss));
                Vector3[] knives = Knives().Select(k => k.transform.position).ToArray();
                Assert.Equal(3, knives.Length);
                Assert.All(at, p => Assert.Contains(knives, k => Vector2.Distance(k, p) < 0.5f));

                // The next round, once the throw's 5 s are up, summons three new mirrors.
                Assert.True(Engine.RunUntil(() => Mirrors(boss).Length == 3, 400));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        private static BulletCmp[] Mirrors(BossController boss) =>
            boss.GetComponentsInChildren<BulletCmp>().Where(b => b.gameObject.activeSelf && b.Controller.Data.Rank == 16119).ToArray();

        /// <summary>The knives a throw leaves: its creeps (19903-19906) and its tracking and laser-path bullets.</summary>
        private static List<Component> Knives()
        {
            var knives = new List<Component>();
            var units = UnitSpawnMgr.Instance.CreepHolder.GetComponentsInChildren<UnitController>()
                .Concat(Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<UnitController>());
            foreach (UnitController unit in units)
            {
                if (!unit.gameObject.activeInHierarchy || unit.Data == null) continue;
                int rank = unit.Data.Rank;
                if (rank >= 19903 && rank <= 19906 || rank == 16109 || rank == 16112) knives.Add(unit);
            }
            return knives;
        }

        /// <summary>
        /// The scientist boss as its room holds it: the boss object (controller, unit, shared health) and its body organ
        /// (Spine model with the mirrors' orbit centre, a creep gun, shield, danmaku), with the bullets and effect its
        /// mirrors and knives use.
        /// </summary>
        private static GameObject ScientistPrefab()
        {
            BossScene.RegisterBullets(16119, 16112, 16113);
            // The tracking knife circles the boss and fires at the hero; the triangle's bullets circle their creep.
            GameObject track = BossScene.RegisterBullet(Part5World.BulletPrefab("Bullet16109"));
            track.AddComponent<CircularMove>();
            BossScene.Danmakus(track, 2, "scientist_knife");
            BossScene.RegisterBullet(Part5World.BulletPrefab("Bullet16111")).AddComponent<CircularMove>();
            AssetBundles.AssetBundleManager.LoadBundleAndCache("bullet");
            Engine.RegisterAsset("creep/SpawnBoxMonsterEffect", Engine.CreatePrefab("SpawnBoxMonsterEffect"));
            AssetBundles.AssetBundleManager.LoadBundleAndCache("creep");

            GameObject prefab = BossScene.BossPrefab("ScientistBoss");
            BossScene.Controller<ScientistBossController>(prefab, 50006, "boss_scientist").MoveSpace = new Rect(-8f, -5f, 16f, 10f);
            GameObject body = BossScene.Organ(prefab, "Body", "idle", "move", "wudi");
            GameObject model = body.transform.Find("Model").gameObject;
            BossScene.Child(model, "Bullet");
            BossScene.Child(model, "GunRotateCenter");
            GameObject gun = BossScene.Child(model, "weapon");
            gun.AddComponent<WeaponController>();
            gun.AddComponent<WeaponDamageCmp>();
            gun.AddComponent<FireBulletCmp>();
            gun.AddComponent<GunCmp>();
            BossScene.Child(gun, "Firepoint");
            body.AddComponent<Rigidbody2D>();
            BossScene.Shield(body);
            BossScene.Danmakus(body, Enumerable.Empty<DanmakuConfig>());
            body.AddComponent<ScientistBodyController>().Id = 50006;
            return prefab;
        }
    }
}
