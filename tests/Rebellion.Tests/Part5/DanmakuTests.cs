using System.Collections.Generic;
using Rebellion.Danmaku;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class DanmakuTests
    {
        private static DanmakuCmp Shooter(string danmakuName, out Unit2 unit, string firstName = null)
        {
            Part5World.Reset();
            var boss = new GameObject("Boss");
            boss.transform.position = new Vector3(3f, 2f, 0f);
            var danmaku = boss.AddComponent<DanmakuCmp>();
            danmaku.Danmakus = new List<DanmakuConfig> { new DanmakuConfig { DanmakuName = danmakuName, Center = boss.transform } };
            if (firstName != null)
            {
                danmaku.Danmakus.Insert(0, new DanmakuConfig { DanmakuName = firstName, Center = boss.transform });
            }
            danmaku.Team = UnitKind.Creep;
            unit = new Unit2(1, UnitKind2.Boss, UnitKind.Creep);
            Damage2 damage = unit.GetOrAddComponent<Damage2>();
            damage.Base = damage.Value = 7;
            danmaku.Init(unit);
            return danmaku;
        }

        [Fact]
        public void RingPatternFromConfigFiresItsBulletsOutwardFromTheCenter()
        {
            DanmakuCmp danmaku = Shooter("ring8", out Unit2 unit);

            danmaku.Play(0);

            List<BulletCmp> bullets = Part5World.LiveBullets();
            Assert.Equal(8, bullets.Count);
            foreach (BulletCmp bullet in bullets)
            {
                Vector2 offset = (Vector2)bullet.transform.position - new Vector2(3f, 2f);
                Assert.InRange(offset.magnitude, 0.99f, 1.01f);
                Vector2 velocity = bullet.MoveBehaviour.GetVelocity();
                Assert.InRange(Vector2.Angle(offset, velocity), 0f, 0.5f);
                Assert.InRange(velocity.magnitude, 7.99f, 8.01f);
                Assert.Equal(7f, bullet.Damage);
                Assert.Same(unit, bullet.Controller.Owner);
            }
        }
    
        [Fact]
        public void RepeatedRingFiresAgainEachIntervalUntilItsCountOrAStop()
        {
            // "ring8_thrice": the ring three times, half a second apart.
            DanmakuCmp danmaku = Shooter("ring8_thrice", out _);
            danmaku.Play(0);
            Assert.Equal(8, Part5World.LiveBullets().Count);
            Engine.RunFrames(33);
            Assert.Equal(16, Part5World.LiveBullets().Count);
            Engine.RunFrames(30);
            Assert.Equal(24, Part5World.LiveBullets().Count);
            Engine.RunFrames(30);
            Assert.Equal(24, Part5World.LiveBullets().Count);

            danmaku = Shooter("ring8_thrice", out _);
            danmaku.Play(0);
            Engine.RunFrames(33);
            danmaku.StopAll();
            Engine.RunFrames(60);
            Assert.Equal(16, Part5World.LiveBullets().Count);
        }

        [Fact]
        public void FunctionPatternLaysItsBulletsAlongTheCurve()
        {
            // "sine_wall": y = 1 * sin(2x) for x from 0 in steps of 0.5, ten bullets, standing still.
            DanmakuCmp danmaku = Shooter("sine_wall", out _);
            danmaku.Play(0);
            Engine.RunFrames(5);

            List<BulletCmp> bullets = Part5World.LiveBullets();
            Assert.Equal(10, bullets.Count);
            var xs = new List<float>();
            foreach (BulletCmp bullet in bullets)
            {
                Vector2 local = (Vector2)bullet.transform.position - new Vector2(3f, 2f);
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
            DanmakuCmp danmaku = Shooter("ring8", out _, firstName: "no_such_danmaku");

            danmaku.Play(0);

            Assert.Equal(8, Part5World.LiveBullets().Count);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => danmaku.Play(1));
        }
    }
}
