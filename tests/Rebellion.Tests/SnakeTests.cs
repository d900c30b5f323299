using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The millipede's snake (boss/Snake), which its body sends at the hero from phase 2 on in its room of 2-2.</summary>
    [Collection("Engine")]
    public class SnakeTests
    {
        [Fact]
        public void TheMillipedesSnakesFollowTheHeroInItsRoomAndDieOnAWallOrAHit()
        {
            TextWriter error = System.Console.Error;
            bool logging = Debug.unityLogger.logEnabled;
            var log = new StringWriter();
            try
            {
                // The run taken to 2-2 as a player takes it: 2-1's boss felled, the portal where it fell taken, a little
                // later each new run, until 2-2's boss room has closed doors above and below (the snakes sent Up and Down
                // run straight on to them).
                Room room = null;
                for (int wait = 150; room == null || !room.GetDoor(Direction2.Top).Door; wait += 7)
                {
                    if (room != null)
                        GameSceneSetup.End();
                    Assert.True(wait < 150 + 7 * 20, "no 2-2 with doors above and below");
                    BossScene.Fell(BossScene.BossRoom());
                    Engine.RunFrames(wait);
                    BossScene.TakePortal(MapSystem.Instance2.MapParent.GetComponentInChildren<Protal3>().transform.position);
                    Assert.Equal(2, MapSystem.Instance2.RegionIndex);
                    room = MapSystem.Instance2.Maps.RoomConfigs.Single(r => r.Kind == MapCellType.Boss);
                }
                Unit2 hero = GameController.Instance.HeroEntity;
                var health = hero.FindComponent<Health2>();
                Transform heroAt = hero.GetController().transform;
                hero.GetController().GetComponent<Rigidbody2D>().position = room.WorldBounds.center + new Vector2(-5.5f, 0f);
                Assert.True(Engine.RunUntil(() => { health.Current = health.Max; return room.Boss != null && room.Boss.IsAwake; }, 600));
                var boss = Assert.IsType<MillipedeBossController>(room.Boss);
                var snakes = (List<RetroSnakerCmp>)typeof(MillipedeBossBodyController).GetField("_snakers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(boss.Organ(0));

                // The hero's hits take it to phase 2 (a phase a hit, each after the shield of the last), where it sends a snake every 15 s.
                var hurt = boss.Organ(0).GetComponent<BossHurtCmp>();
                while (boss.Phase < 2)
                {
                    hurt.TakeDamage(hero, new DamageInfo(boss.Stats.Max * 0.2f, 0f, false, DamageKind.Normal, true));
                    Engine.RunUntil(() => { health.Current = health.Max; return false; }, 250);
                }
                Debug.unityLogger.logEnabled = true;
                System.Console.SetError(log);
                // Each snake's head stays in the room while it lives; where it ends is kept (the pool sends the same
                // snake again once it has ended).
                var seen = new HashSet<RetroSnakerCmp>();
                int sent = 0, toDoor = 0;
                // A unit it ends on: the hero, or one of the millipede's organs (a hit that hurts the boss).
                var units = boss.OrganList.Select(o => o.transform).Append(heroAt).ToList();
                Vector2 Nearest(Vector2 head) => units.Select(u => (Vector2)u.position).OrderBy(u => Vector2.Distance(u, head)).First();
                var ends = new List<(Vector2 head, Vector2 unit)>();
                Rect inside = room.WorldBounds;
                Engine.RunUntil(() =>
                {
                    health.Current = health.Max;
                    foreach (RetroSnakerCmp snake in snakes)
                    {
                        if (seen.Add(snake))
                        {
                            sent++;
                            if (room.GetDoor(new[] { Direction2.Top, Direction2.Bottom, Direction2.Left, Direction2.Right }[(int)snake.InitDirection]).Door)
                                toDoor++;
                            snake.Died += s => { seen.Remove(s); ends.Add((s.transform.position, Nearest(s.transform.position))); };
                        }
                        Assert.True(inside.Contains(snake.transform.position), "snake at " + snake.transform.position + " out of " + inside);
                    }
                    return false;
                }, 60 * 60);
                Assert.True(sent >= 3, "snakes: " + sent);
                // A closed door stops a snake as a wall does: none sent to one leaves the room through it.
                Assert.True(toDoor >= 1, "snakes sent to a door: " + toDoor);
                Assert.True(ends.Count >= 2, "ended: " + ends.Count);
                // It ends on the hero or the millipede, or on a wall or a closed door: a collider of the room tagged Object, in its reach.
                var walls = room.Tilemap.GetComponentsInChildren<Collider2D>().Where(c => c.CompareTag(Tags.ObjectTag)).ToList();
                foreach (var (head, at) in ends)
                    Assert.True(Vector2.Distance(head, at) < 1.5f || walls.Any(w => Vector2.Distance(w.bounds.ClosestPoint(head), head) < 1f), "ended at " + head + ", the nearest unit at " + at);

                // Felled, the millipede sends no more; the snake still out ends, none is left.
                BossScene.Fell(room);
                Assert.True(Engine.RunUntil(() => { health.Current = health.Max; return snakes.Count == 0; }, 20 * 60));
                Assert.DoesNotContain("RetroSnakerCmp", log.ToString());
            }
            finally
            {
                System.Console.SetError(error);
                Debug.unityLogger.logEnabled = logging;
                GameSceneSetup.End();
            }
        }
    }
}
