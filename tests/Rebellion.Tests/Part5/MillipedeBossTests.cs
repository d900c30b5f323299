using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rebellion.Danmaku;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The boss job for the millipede: met in its room, it runs its phase-0 abilities in turn at the hero.</summary>
    [Collection("Engine")]
    public class MillipedeBossTests
    {
        [Fact]
        public void TheMillipedeWakesAndRunsItsAbilitiesAtTheHero()
        {
            try
            {
                Room room = BossScene.NewRun();
                Transform hero = GameController.Instance.HeroEntity.GetController().transform;
                Vector2 heroAt = hero.position;
                // Placed as MapSystem.SpawnBoss places it, JumpDistance (7) from the hero.
                var boss = Object.Instantiate(MillipedePrefab()).GetComponent<MillipedeBossController>();
                boss.transform.parent = MapSystem.Instance2.MapParent.transform;
                boss.transform.position = heroAt + new Vector2(7f, 0f);
                room.Boss = boss;
                boss.Map = room;
                boss.InitSettings();
                Engine.RunFrames(10);
                BossScene.Meet(boss);
                Assert.True(boss.IsAwake);

                // Phase 0 runs its two groups, the spit (ability 0: "attack10", a stream of aimed
                // bullets, "attack1000") and the burrow (ability 1: "attack" down, up with "attack2"),
                // in the order Run shuffled them to, one after the other.
                var order = (int[][])typeof(BossController).GetField("AbilityGroups", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(boss);
                Assert.Equal(new[] { 0, 1 }, order.Select(g => g[0]).OrderBy(a => a));
                var body = boss.Organ(0);
                var animation = body.GetComponentInChildren<AnimationController>(true);
                var seen = new List<string>();
                var aimed = new Dictionary<BulletCmp, float>();
                Engine.RunUntil(() =>
                {
                    string name = animation.GetCurrentTrack(0).Animation.Name;
                    if (seen.Count == 0 || seen[seen.Count - 1] != name)
                        seen.Add(name);
                    // As the millipede dives the hero steps aside.
                    if (name == "attack" && (Vector2)hero.position == heroAt)
                        hero.position = heroAt + new Vector2(0f, 3f);
                    foreach (BulletCmp b in Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>())
                        if (b.Controller.Data.Rank == 16067 && !aimed.ContainsKey(b))
                            aimed[b] = Vector2.Angle(b.MoveBehaviour.GetVelocity(), hero.position - body.transform.position);
                    return seen.Contains("attack1000") && seen.Contains("attack2");
                }, 1200);
                string[] starts = { "attack10", "attack" }, ends = { "attack1000", "attack2" };
                int first = order[0][0], next = order[1][0];
                int[] at = new[] { starts[first], ends[first], starts[next], ends[next] }.Select(n => seen.IndexOf(n)).ToArray();
                Assert.True(at[0] >= 0 && at[0] < at[1] && at[1] < at[2] && at[2] < at[3], string.Join(",", seen));

                // The spit's bullets fly from the head at the hero (within its random 5 degrees).
                Assert.NotEmpty(aimed);
                Assert.All(aimed.Values, angle => Assert.InRange(angle, 0f, 6f));
                // The hero stood JumpDistance away inside the move space: the burrow comes up where it stood.
                Assert.InRange(Vector2.Distance(body.transform.position, heroAt), 0f, 0.1f);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// The millipede as its boss room holds it: the boss (unit, controller and its move space)
        /// with the head (organ unit, hurt, Spine model that clips while burrowing, shield, three
        /// aimed emitters) and the body chain that shows while it burrows; the barrage's bullet is a
        /// parabola that bursts into a ring where it lands.
        /// </summary>
        private static GameObject MillipedePrefab()
        {
            GameObject barrage = Part5World.BulletPrefab<ParabolaMove>("Bullet16136");
            Engine.CreatePrefab("Skeleton").AddComponent<Spine.Unity.SkeletonAnimation>().transform.SetParent(barrage.transform, false);
            Danmakus(barrage, 9, "millipede_ring");
            Engine.RegisterAsset("bullet/Bullet16136", barrage);
            Engine.RegisterAsset("bullet/Bullet16067", Part5World.BulletPrefab("Bullet16067"));
            Engine.RegisterAsset("bullet/Bullet16075", Part5World.BulletPrefab("Bullet16075"));
            AssetBundles.AssetBundleManager.LoadBundleAndCache("bullet");
            AssetBundles.AssetBundleManager.LoadBundleAndCache("boss");

            GameObject prefab = Engine.CreatePrefab("MillipedeBoss");
            prefab.AddComponent<UnitController>();
            var unit = prefab.AddComponent<BossUnitCmp>();
            unit.Type = UnitKind2.Boss;
            unit.Team = UnitKind.Creep;
            unit.Health = 600;
            var boss = prefab.AddComponent<MillipedeBossController>();
            boss.Id = 50002;
            boss.Name = "boss_millipede";
            boss.MoveSpace = new Rect(-12f, -6f, 24f, 12f);

            GameObject head = Organ(prefab, "Head", "idle", "wudi", "attack10", "attack100", "attack1000", "attack", "attack2");
            head.transform.Find("Model").gameObject.AddComponent<ClippableSpine>();
            head.AddComponent<BossHurtCmp>();
            head.AddComponent<BoxCollider2D>();
            var shield = Engine.CreatePrefab("Shield");
            shield.transform.SetParent(head.transform, false);
            shield.AddComponent<SpriteRenderer>();
            shield.AddComponent<CircleCollider2D>();
            shield.AddComponent<Shield>();
            head.AddComponent<ShieldCmp>();
            Danmakus(head, 3, "millipede_aimed");
            head.AddComponent<MillipedeBossBodyController>().Id = 50002;

            GameObject chain = Organ(prefab, "Body2");
            var follow = Engine.CreatePrefab("Chain");
            follow.transform.SetParent(chain.transform, false);
            follow.AddComponent<SpriteRenderer>();
            var links = new Transform[2];
            for (int i = 0; i < links.Length; i++)
            {
                links[i] = Engine.CreatePrefab("Link" + i).transform;
                links[i].SetParent(follow.transform, false);
                links[i].gameObject.AddComponent<SpriteRenderer>();
            }
            follow.AddComponent<ChainFollow>().Chain = links;
            chain.AddComponent<MillipedeBossBody2Controller>().Id = 50002;
            return prefab;
        }

        private static GameObject Organ(GameObject boss, string name, params string[] animations)
        {
            var organ = Engine.CreatePrefab(name);
            organ.transform.SetParent(boss.transform, false);
            var unit = organ.AddComponent<BossOrganUnitCmp>();
            unit.Type = UnitKind2.BossOrgan;
            unit.Team = UnitKind.Creep;
            var model = Engine.CreatePrefab("Model");
            model.transform.SetParent(organ.transform, false);
            var body = Engine.CreatePrefab("Body");
            body.layer = GameLayers.BodyLayer;
            body.transform.SetParent(model.transform, false);
            body.AddComponent<BoxCollider2D>();
            model.AddComponent<MeshRenderer>();
            model.AddComponent<Spine.Unity.SkeletonAnimation>();
            typeof(AnimationController).GetField("AnimationDefList", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(model.AddComponent<AnimationController>(), animations.Select(n => new AnimationController.AnimationDef { name = n }).ToList());
            var spine = organ.AddComponent<ModelSpineCmp>();
            spine.SpawnAnimationName = "";
            spine.DeathAnimationName = "";
            return organ;
        }

        private static void Danmakus(GameObject owner, int count, string name)
        {
            var danmaku = owner.AddComponent<DanmakuCmp>();
            danmaku.Team = UnitKind.Creep;
            danmaku.Danmakus = Enumerable.Range(0, count).Select(_ => new DanmakuConfig { DanmakuName = name, Center = owner.transform }).ToList();
        }
    }
}
