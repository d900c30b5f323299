using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
                BossScene.NewRun();
                Transform hero = GameController.Instance.HeroEntity.GetController().transform;
                Health2 heroHealth = GameController.Instance.HeroEntity.FindComponent<Health2>();
                Vector2 heroAt = hero.position;
                // Placed as MapSystem.SpawnBoss places it, JumpDistance (7) from the hero.
                var boss = BossScene.Spawn<MillipedeBossController>(BossScene.Load("boss/MillipedeBoss"), heroAt + new Vector2(7f, 0f));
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
                // Bullets come from one pool, so the spit may fly the barrage's ring bullets again: each spawn is told by
                // the bullet turning live, and the spit's by the clip playing then.
                var live = new HashSet<BulletCmp>();
                var aimed = new List<float>();
                Engine.RunUntil(() =>
                {
                    string name = animation.GetCurrentTrack(0).Animation.Name;
                    if (seen.Count == 0 || seen[seen.Count - 1] != name)
                        seen.Add(name);
                    // The hero is kept alive (the spit at three units would kill it and the run would pause).
                    heroHealth.Current = heroHealth.Max;
                    // As the millipede dives the hero steps aside.
                    if (name == "attack" && (Vector2)hero.position == heroAt)
                        hero.position = heroAt + new Vector2(0f, 3f);
                    live.RemoveWhere(b => !b.gameObject.activeSelf);
                    foreach (BulletCmp b in Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>())
                        if (b.Controller.Data.Rank == 16067 && live.Add(b) && name.StartsWith("attack10"))
                            aimed.Add(Vector2.Angle(b.MoveBehaviour.GetVelocity(), hero.position - body.transform.position));
                    return seen.Contains("attack1000") && seen.Contains("attack2");
                }, 1200);
                string[] starts = { "attack10", "attack" }, ends = { "attack1000", "attack2" };
                int first = order[0][0], next = order[1][0];
                int[] at = new[] { starts[first], ends[first], starts[next], ends[next] }.Select(n => seen.IndexOf(n)).ToArray();
                Assert.True(at[0] >= 0 && at[0] < at[1] && at[1] < at[2] && at[2] < at[3], string.Join(",", seen));

                // The spit's bullets fly from the head at the hero (within its random 5 degrees).
                Assert.NotEmpty(aimed);
                Assert.All(aimed, angle => Assert.InRange(angle, 0f, 6f));
                // The hero stood JumpDistance away inside the move space: the burrow comes up where it stood.
                Assert.InRange(Vector2.Distance(body.transform.position, heroAt), 0f, 0.1f);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>A new run with the millipede of src/Resources placed five units right of its first room's centre.</summary>
        private static MillipedeBossController NewMillipede(out Room room)
        {
            room = BossScene.NewRun();
            var boss = BossScene.Spawn<MillipedeBossController>(BossScene.Load("boss/MillipedeBoss"), room.WorldBounds.center + new Vector2(5f, 0f));
            Engine.RunFrames(10);
            return boss;
        }

        [Fact]
        public void TheBurrowsBarrageLobsShellsThatBurstIntoRingsWhereTheyLand()
        {
            try
            {
                var boss = NewMillipede(out Room room);
                GameController.Instance.HeroEntity.GetController().transform.position = room.WorldBounds.center + new Vector2(-8f, 5f);

                // Ability 1: as it dives it lobs six shells (bullet 16136) at cells of its move space; each lands and
                // bursts into a ring of eight bullets (16067, "millipede_ring") flying out from where it fell.
                var shells = new Dictionary<BulletCmp, Vector2>();
                var rings = new List<(Vector2 at, Vector2 velocity)>();
                var live = new HashSet<BulletCmp>();
                bool done = false;
                boss.UseAbility(1).Then(() => done = true);
                Assert.True(Engine.RunUntil(() =>
                {
                    live.RemoveWhere(b => !b.gameObject.activeSelf);
                    foreach (BulletCmp b in Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>())
                    {
                        if (b.BulletId == 16136 && b.MoveBehaviour is ParabolaMove move && !move.IsLaunched)
                            shells[b] = b.transform.position;
                        if (b.BulletId == 16067 && live.Add(b))
                            rings.Add((b.transform.position, b.MoveBehaviour.GetVelocity()));
                    }
                    return done;
                }, 1200));

                Assert.Equal(6, shells.Count);
                Assert.Equal(6 * 8, rings.Count);
                foreach (var (at, velocity) in rings)
                {
                    Assert.Contains(shells.Values, landed => Mathf.Abs(Vector2.Distance(landed, at) - 1f) < 0.01f && Vector2.Angle(velocity, at - landed) < 1f);
                }
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheMillipedeCallsUpOneMinionAtATime()
        {
            try
            {
                var boss = NewMillipede(out Room room);

                // Ability 4 ("attack5") spawns creep 10098 and ends with its clip (it hung without one); a second cast while the minion lives adds none.
                bool done = false;
                boss.UseAbility(4).Then(() => done = true);
                Assert.True(Engine.RunUntil(() => done, 600));
                Engine.RunFrames(120);
                boss.UseAbility(4);
                Engine.RunFrames(120);
                var minion = Assert.Single(UnitSpawnMgr.Instance.CreepHolder.GetComponentsInChildren<UnitController>());
                Assert.Equal(10098, minion.Data.Rank);
                // Its AI wakes once its "born" clip has played.
                Assert.True(minion.GetComponent<AiBrain>().enabled);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheMillipedesTunnelToTheMiddleOfItsSpaceComesUpThere()
        {
            try
            {
                var boss = NewMillipede(out Room room);
                var body = boss.Organ(0);
                var model = body.GetComponentInChildren<AnimationController>(true).gameObject;

                // Ability 6 (from phase 1 on): it dives ("attack"), tunnels underground to the cell at the middle of its
                // move space and comes up there ("attack2").
                bool done = false, under = false;
                boss.UseAbility(6).Then(() => done = true);
                Assert.True(Engine.RunUntil(() => { under |= !model.activeSelf; return done; }, 600));
                Assert.True(under);
                Assert.True(model.activeSelf);
                CellGrid layout = MapSystem.Instance2.Layout;
                Vector2 middle = layout.ToWorld(layout.ToCell(boss.GetMoveSpaceInWorld().center));
                Assert.InRange(Vector2.Distance(body.transform.position, middle), 0f, 0.01f);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }
    }
}
