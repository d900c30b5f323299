using System.Collections.Generic;
using System.Linq;
using Rebellion.Danmaku;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The boss job for the spider-man boss: met in its room, it comes up and runs phase 0's groups at the hero.</summary>
    [Collection("Engine")]
    public class SpiderManBossTests
    {
        [Fact]
        public void TheSpiderManBossEmergesAndRunsItsAbilitiesAtTheHero()
        {
            var played = new List<string>();
            System.Action record = null;
            try
            {
                Room room = BossScene.NewRun();
                Unit2 hero = GameController.Instance.HeroEntity;
                var boss = BossScene.Spawn<SpiderManBoss>(BossScene.Load("boss/SpiderManBoss"), room.WorldBounds.center + new Vector2(6f, 0f));
                var animation = boss.Organ(0).GetComponentInChildren<AnimationController>();
                record = () =>
                {
                    string name = animation.GetCurrentTrack(0)?.Animation.Name;
                    if (name != null && (played.Count == 0 || played[played.Count - 1] != name))
                        played.Add(name);
                };
                Engine.OnUpdate += record;
                Engine.RunFrames(10);
                BossScene.Meet(boss);

                // It waits underground (the burrow at Start) and comes up when met.
                Assert.Equal(new[] { "attack71", "attack72" }, played.Take(2));
                Assert.True(boss.IsAwake);

                // Phase 0 shuffles its groups {0} (shots at the hero, "attack1"), {4} (silk walls, "attack5")
                // and {2} (shots into each third of the circle, "attack3"); each runs once, and it moves after each.
                Vector2 heroCenter = hero.GetSceneComponent<ModelCmp>().Center;
                var aimed = new List<BulletCmp>();
                var headings = new List<float>();  // each aimed bullet's heading to the hero when first seen (bullets move)
                var sector = new List<BulletCmp>();
                Assert.True(Engine.RunUntil(() =>
                {
                    foreach (BulletCmp b in Live(16123).Except(aimed).ToList())
                    {
                        aimed.Add(b);
                        headings.Add(Vector2.Angle(b.MoveBehaviour.GetVelocity(), heroCenter - (Vector2)b.transform.position));
                    }
                    sector.AddRange(Live(16137).Except(sector));
                    return new[] { "attack1", "attack3", "attack5" }.All(played.Contains) && played.Last() == "move";
                }, 1800));
                string[] run = played.Skip(2).ToArray();
                Assert.Equal(new[] { "move", "move", "move" }, new[] { run[1], run[3], run[5] });
                Assert.Equal(new[] { "attack1", "attack3", "attack5" }, new[] { run[0], run[2], run[4] }.OrderBy(n => n));
                Assert.Equal(6, run.Length);

                // Pattern 0 is turned at the hero before it fires.
                Assert.NotEmpty(aimed);
                Assert.Contains(headings, angle => angle < 5f);
                // Patterns 1, 2 and 3 fire into the sectors 0-120, 120-240 and 240-360 degrees in turn.
                Assert.Equal(3, sector.Count);
                for (int i = 0; i < 3; i++)
                {
                    Vector2 v = sector[i].MoveBehaviour.GetVelocity();
                    float angle = (Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg + 360f) % 360f;
                    Assert.InRange(angle, 120f * i - 0.5f, 120f * (i + 1) + 0.5f);
                }
                // Each event of "attack5" raises three silk walls: two anchors that a silk joins, bullets hooked along it.
                Assert.Equal(2 * 3 * 2, Spawned(16121));
                Assert.True(Spawned(16124) > 0);
            }
            finally
            {
                Engine.OnUpdate -= record;
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TurnedToPhaseTwoItSlamsASoundWaveOnTheHeroAndRunsItsSilkVolley()
        {
            try
            {
                Room room = BossScene.NewRun();
                Unit2 hero = GameController.Instance.HeroEntity;
                var boss = BossScene.Spawn<SpiderManBoss>(BossScene.Load("boss/SpiderManBoss"), (Vector2)hero.GetController().transform.position + new Vector2(3f, 0f));
                Engine.RunFrames(10);
                BossScene.Meet(boss);
                Unit2 body = boss.Organ(0).Unit.Controller.Data;
                var animation = boss.Organ(0).GetComponentInChildren<AnimationController>();
                var hurt = boss.Organ(0).GetComponent<BossHurtCmp>();
                // Hits the hero takes from the body's own abilities (no bullet).
                var waves = new List<float>();
                hero.GetSceneComponent<HurtBaseCmp>().AfterDamage += (attacker, damage) =>
                {
                    if (attacker == body && damage.Bullet == null)
                        waves.Add(damage.Total);
                };
                var health = hero.FindComponent<Health2>();
                System.Action keepAlive = () => health.Current = health.Max;
                Engine.OnUpdate += keepAlive;
                try
                {
                    // Two hits turn it to phase 1, then (its shield down) to phase 2; each turn it slams ("wudi"), and
                    // the slam's sound wave (spiderman_sound_wave) hurts the hero within its reach.
                    hurt.TakeDamage(hero, new DamageInfo(150f, 0f, false, DamageKind.Normal, true));
                    Engine.RunFrames(300);
                    waves.Clear();
                    // (The body moves between casts: the hero stands by it for the slam.)
                    hero.GetController().transform.position = (Vector2)boss.Organ(0).transform.position + new Vector2(1.5f, 0f);
                    hurt.TakeDamage(hero, new DamageInfo(150f, 0f, false, DamageKind.Normal, true));
                    Assert.Equal(2, boss.Phase);
                    Assert.True(Engine.RunUntil(() => waves.Count > 0, 120));
                    Assert.Equal(new[] { 2f }, waves);

                    // Phase 2 holds the silk volley ("attack6"), which the body runs and then goes on to the next group.
                    var played = new List<string>();
                    Assert.True(Engine.RunUntil(() =>
                    {
                        string name = animation.GetCurrentTrack(0).Animation.Name;
                        if (played.Count == 0 || played[played.Count - 1] != name)
                            played.Add(name);
                        int at = played.IndexOf("attack6");
                        return at >= 0 && played.Skip(at + 1).Any(n => n.StartsWith("attack"));
                    }, 3600), string.Join(",", played));
                }
                finally
                {
                    Engine.OnUpdate -= keepAlive;
                }
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void ItsSpawnCastBringsTwoSpiderlings()
        {
            try
            {
                Room room = BossScene.NewRun();
                var boss = BossScene.Spawn<SpiderManBoss>(BossScene.Load("boss/SpiderManBoss"), room.WorldBounds.center + new Vector2(5f, 0f));
                Engine.RunFrames(10);
                BossScene.Meet(boss);

                // Ability 3 ("attack5") spawns two spiders, creep 10016, at its fire event.
                boss.UseAbility(3);
                Engine.RunFrames(120);
                Assert.Equal(new[] { 10016, 10016 }, UnitSpawnMgr.Instance.CreepHolder.GetComponentsInChildren<UnitController>().Select(u => u.Data.Rank));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        private static IEnumerable<BulletCmp> Live(int id) =>
            Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>()
                .Where(b => b.gameObject.activeSelf && b.Controller.Data.Rank == id);

        private static int Spawned(int id) =>
            Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>(true).Count(b => b.Controller.Data.Rank == id);
    }
}
