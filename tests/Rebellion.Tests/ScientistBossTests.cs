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
                // Placed as MapSystem.SpawnBoss places a chapter's boss, the hero by the room's left wall (out of the mirrors' reach).
                GameController.Instance.HeroEntity.GetController().GetComponent<Rigidbody2D>().position = room.WorldBounds.center + new Vector2(-6f, 0f);
                var boss = BossScene.Spawn<ScientistBossController>(BossScene.Load("boss/ScientistBoss"), room.WorldBounds.center + new Vector2(1f, 0f));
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
                var at = new Vector3[mirrors.Length];
                // Each knife where it first appears (knives move once thrown).
                var knives = new Dictionary<Component, Vector3>();
                System.Action seeKnives = () =>
                {
                    foreach (Component knife in Knives().Where(k => !knives.ContainsKey(k)))
                        knives[knife] = knife.transform.position;
                };
                Assert.True(Engine.RunUntil(() =>
                {
                    seeKnives();
                    for (int i = 0; i < mirrors.Length; i++)
                        if (mirrors[i].gameObject.activeSelf) at[i] = mirrors[i].transform.position;
                    return mirrors.All(m => !m.gameObject.activeSelf);
                }, 600));
                Assert.InRange(body.transform.localPosition.magnitude, 0f, 3.1f);
                for (int frame = 0; frame < 15; frame++)
                {
                    seeKnives();
                    Engine.Step();
                }
                Assert.Empty(Mirrors(boss));
                Assert.Equal(3, knives.Count);
                Assert.All(at, p => Assert.Contains(knives.Values, k => Vector2.Distance(k, p) < 0.5f));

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
    }
}
