using System.Collections.Generic;
using System.Linq;
using Rebellion.Danmaku;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class DanmakuTests : Part5RunTest
    {
        /// <summary>The bee boss of src/Resources (boss/BeeQueenBoss) placed in the run's first room: its body's emitters.</summary>
        private static DanmakuCmp Bee()
        {
            Part5World.Run();
            return BossScene.SpawnBee(new Vector3(3f, 2f, 0f)).GetComponentInChildren<DanmakuCmp>();
        }

        /// <summary>
        /// Patterns of danmakus.txt that no shipped emitter names, given to the bee's emitter at its first centre as a
        /// prefab's Danmakus entries name them; returns the first new slot. They name no BulletDamage, so the emitter
        /// reads its unit's Damage2, which a boss's row does not give.
        /// </summary>
        private static int Add(DanmakuCmp danmaku, params string[] names)
        {
            danmaku.Unit.GetOrAddComponent<Damage2>();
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

            List<BulletCmp> bullets = Part5World.LiveBullets();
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
        public void RepeatedRingFiresAgainEachIntervalUntilItsCountOrAStop()
        {
            // "ring8_thrice": the ring three times, half a second apart.
            DanmakuCmp danmaku = Bee();
            danmaku.Play(Add(danmaku, "ring8_thrice"));
            Assert.Equal(8, Part5World.LiveBullets().Count);
            Engine.RunFrames(33);
            Assert.Equal(16, Part5World.LiveBullets().Count);
            Engine.RunFrames(30);
            Assert.Equal(24, Part5World.LiveBullets().Count);
            Engine.RunFrames(30);
            Assert.Equal(24, Part5World.LiveBullets().Count);

            danmaku = Bee();
            danmaku.Play(Add(danmaku, "ring8_thrice"));
            Engine.RunFrames(33);
            danmaku.StopAll();
            Engine.RunFrames(60);
            Assert.Equal(16, Part5World.LiveBullets().Count);
        }

        [Fact]
        public void FunctionPatternLaysItsBulletsAlongTheCurve()
        {
            // "sine_wall": y = 1 * sin(2x) for x from 0 in steps of 0.5, ten bullets, standing still.
            DanmakuCmp danmaku = Bee();
            Vector2 center = danmaku.Danmakus[0].Center.position;
            danmaku.Play(Add(danmaku, "sine_wall"));
            Engine.RunFrames(5);

            List<BulletCmp> bullets = Part5World.LiveBullets();
            Assert.Equal(10, bullets.Count);
            var xs = new List<float>();
            foreach (BulletCmp bullet in bullets)
            {
                Vector2 local = (Vector2)bullet.transform.position - center;
                Assert.Equal(Mathf.Sin(2f * local.x), local.y, 3);
                xs.Add(local.x);
            }
            xs.Sort();
            for (int i = 0; i < xs.Count; i++)
            {
                Assert.Equal(i * 0.5f, xs[i], 3);
            }
        }
    
        [Fact]
        public void DanmakuMissingFromTheConfigTakesNoSlot()
        {
            DanmakuCmp danmaku = Bee();
            int slot = Add(danmaku, "no_such_danmaku", "ring8_thrice");

            danmaku.Play(slot);

            Assert.Equal(8, Part5World.LiveBullets().Count);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => danmaku.Play(slot + 1));
        }
    }
}
