using System.Collections.Generic;
using System.Linq;
using Rebellion.Danmaku;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class DanmakuTests
    {
        /// <summary>The bee boss of src/Resources (boss/BeeQueenBoss) placed in the run's first room: its body's emitters.</summary>
        private static DanmakuCmp Bee()
        {
            GameRun.Run();
            return BossScene.SpawnBee(new Vector3(3f, 2f, 0f)).GetComponentInChildren<DanmakuCmp>();
        }

        /// <summary>
        /// Patterns by name given to the bee's emitter at its first centre, as a prefab's Danmakus entries name them;
        /// returns the first new slot.
        /// </summary>
        private static int Add(DanmakuCmp danmaku, params string[] names)
        {
            int slot = danmaku.Danmakus.Count;
            Transform center = danmaku.Danmakus[0].Center;
            danmaku.Danmakus = names.Select(name => new DanmakuConfig { DanmakuName = name, Center = center }).ToList();
            danmaku.Init(danmaku.Unit);
            return slot;
        }

        [Fact]
        public void RingPatternFromConfigFiresItsBulletsOutwardFromTheCenter()
        {
            // The bee's first emitter: "bee_ring", eight bullets of 2 damage on a ring of radius 1 round Body/Danmaku0.
            DanmakuCmp danmaku = Bee();
            Vector2 center = danmaku.Danmakus[0].Center.position;

            danmaku.Play(0);

            List<BulletCmp> bullets = GameRun.LiveBullets();
            Assert.Equal(8, bullets.Count);
            foreach (BulletCmp bullet in bullets)
            {
                Vector2 offset = (Vector2)bullet.transform.position - center;
                Assert.InRange(offset.magnitude, 0.99f, 1.01f);
                Vector2 velocity = bullet.MoveBehaviour.GetVelocity();
                Assert.InRange(Vector2.Angle(offset, velocity), 0f, 0.5f);
                Assert.InRange(velocity.magnitude, 7.99f, 8.01f);
                Assert.Equal(2f, bullet.Damage);
                Assert.Same(danmaku.Unit, bullet.Controller.Owner);
            }
        }

        [Fact]
        public void DanmakuMissingFromTheConfigTakesNoSlot()
        {
            DanmakuCmp danmaku = Bee();
            int slot = Add(danmaku, "no_such_danmaku", "bee_ring");

            danmaku.Play(slot);

            Assert.Equal(8, GameRun.LiveBullets().Count);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => danmaku.Play(slot + 1));
        }
    }
}
