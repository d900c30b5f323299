using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Bullets take speed, range and life from their config row and their move steps them frame by frame.
    /// </summary>
    [Collection("Engine")]
    public class BulletMoveTests
    {
        private static BulletCmp Spawn(string prefab, int bulletId, Vector3 from)
        {
            UnitController spawned = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(prefab, bulletId, UnitKind.Hero, from);
            spawned.Owner = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            return spawned.GetComponent<BulletCmp>();
        }

        [Fact]
        public void LinearBulletFliesAtItsConfigSpeedAndDiesWhenItsRangeIsFlown()
        {
            GameRun.Reset();
            // Row 16137 (the danmaku rings' plain bullet): speed 8, range 16, so it lives two seconds.
            BulletCmp bullet = Spawn("bullet/Bullet16137", 16137, Vector3.zero);
            bullet.StartMoveBullet(new Vector2(0f, 3f));

            Assert.Equal(new Vector2(0f, 8f), bullet.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(90f, bullet.transform.eulerAngles.z, 3);
            Assert.Equal(2f, bullet.LifeTimer.Life, 3);
            Engine.RunFrames(114);
            Assert.True(bullet.gameObject.activeSelf);
            Engine.RunFrames(10);
            Assert.False(bullet.gameObject.activeSelf);
        }

        [Fact]
        public void SpeedChangeInFlightKeepsTheRangeLeftToFly()
        {
            GameRun.Reset();
            BulletCmp bullet = Spawn("bullet/Bullet16137", 16137, Vector3.zero);
            bullet.StartMoveBullet(Vector2.right);
            Engine.RunFrames(60);

            // One second flown at 8: 8 of the 16 are left, which take half a second at double speed.
            bullet.Controller.Data.FindComponent<BulletSpeedMultiplier2>().Value = 2f;

            Assert.Equal(16f, bullet.MoveBehaviour.GetVelocity().x, 3);
            Assert.Equal(0.5f, bullet.LifeTimer.Life, 2);
            Engine.RunFrames(27);
            Assert.True(bullet.gameObject.activeSelf);
            Engine.RunFrames(6);
            Assert.False(bullet.gameObject.activeSelf);
        }
    
        [Fact]
        public void ParabolaStepsItsBodyEachFixedStepAlongItsArcAndLandsOnItsMark()
        {
            GameRun.Reset();
            int steps = 0;
            System.Action count = () => steps++;
            Engine.OnFixedUpdate += count;
            try
            {
                // The spider's magma (row 16122), thrown as its ability throws it: 6 along in 1 second, height on -z.
                BulletCmp lob = Spawn("bullet/Bullet16122", 16122, Vector3.zero);
                int landed = 0;
                ((ParabolaMove)lob.MoveBehaviour).Move(Vector2.right, 6f, 1f, _ => landed++);
                steps = 0;
                // Each step adds the velocity, then gravity 19.6 to a start z speed of -9.8.
                const float dt = 0.02f;
                System.Func<int, float> z = n => dt * (-9.8f * n + 19.6f * dt * n * (n - 1) / 2f);
                Engine.RunUntil(() => steps == 10, 60);
                Assert.InRange(Vector3.Distance(new Vector3(6f * dt * 10, 0f, z(10)), lob.transform.position), 0f, 1e-4f);
                Engine.RunUntil(() => steps == 25, 60);
                Assert.Equal(z(25), lob.transform.position.z, 3);
                Assert.True(z(25) < z(10));
                Engine.RunUntil(() => steps == 40, 60);
                Assert.True(lob.transform.position.z > z(25));
                Assert.Equal(0, landed);
                Assert.True(Engine.RunUntil(() => landed == 1, 60));
                Assert.Equal(new Vector3(6f, 0f, 0f), lob.transform.position);
            }
            finally
            {
                Engine.OnFixedUpdate -= count;
            }
        }
    }
}
