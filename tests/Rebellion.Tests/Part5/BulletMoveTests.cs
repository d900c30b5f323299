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
            Part5World.Reset();
            // Row 16136: speed 8, range 16, so it lives two seconds.
            BulletCmp bullet = Spawn("bullet/Bullet16136", 16136, Vector3.zero);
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
        public void BoomerangFliesOutItsRangeThenComesBackToItsTargetAndDies()
        {
            Part5World.Reset();
            Engine.RegisterAsset("bullet/Boomerang", Part5World.BulletPrefab<BoomerangMove>("Boomerang"));
            var hand = new GameObject("Hand").transform;
            BulletCmp bullet = Spawn("bullet/Boomerang", 16136, Vector3.zero);
            var boomerang = bullet.GetComponent<BoomerangMove>();
            boomerang.Target = hand;
            bullet.StartMoveBullet(Vector2.right);

            // Out at 8 a second for its 16 of range: two seconds.
            Engine.RunFrames(60);
            Assert.InRange(bullet.transform.position.x, 7.5f, 8.5f);
            Engine.RunFrames(60);
            Assert.InRange(bullet.transform.position.x, 15.5f, 16.5f);
            Engine.RunFrames(60);
            Assert.InRange(bullet.transform.position.x, 7.5f, 8.5f);
            Assert.True(bullet.gameObject.activeSelf);
            Engine.RunFrames(62);
            Assert.False(bullet.gameObject.activeSelf);
        }
    
        [Fact]
        public void AcceleratingBulletGainsSpeedEachStepUpToItsLimit()
        {
            Part5World.Reset();
            GameObject prefab = Part5World.BulletPrefab<AccelerateMove>("Rocket");
            var accelerate = prefab.GetComponent<AccelerateMove>();
            accelerate.Acc = 10f;
            accelerate.EnableSpeedLimit = true;
            accelerate.SpeedLimit = 12f;
            Engine.RegisterAsset("bullet/Rocket", prefab);
            BulletCmp bullet = Spawn("bullet/Rocket", 16136, Vector3.zero);
            bullet.StartMoveBullet(Vector2.up);
            var body = bullet.GetComponent<Rigidbody2D>();

            Assert.Equal(8f, body.velocity.y, 3);
            // 10 a second more each second: about 10.5 after a quarter second.
            Engine.RunFrames(15);
            Assert.InRange(body.velocity.y, 10.2f, 10.8f);
            // The limit of 12 is reached after 0.4 seconds and kept.
            Engine.RunFrames(45);
            Assert.Equal(12f, body.velocity.y, 3);
        }

        [Fact]
        public void SequenceRunsEachStageForItsDurationThenHandsOnItsVelocity()
        {
            Part5World.Reset();
            GameObject prefab = Engine.CreatePrefab("Staged");
            prefab.AddComponent<Rigidbody2D>();
            prefab.AddComponent<UnitModifierCmp>();
            prefab.AddComponent<UnitController>();
            prefab.AddComponent<LifeTimeCmp>();
            prefab.AddComponent<BulletDieCmp>();
            var sequence = prefab.AddComponent<SequenceMove>();
            var accelerate = prefab.AddComponent<AccelerateMove>();
            accelerate.Acc = 10f;
            var cruise = prefab.AddComponent<LinearMove>();
            prefab.AddComponent<BulletCmp>();
            sequence.Moves = new[]
            {
                new Move_Duration { Move = accelerate, Duration = 0.5f },
                new Move_Duration { Move = cruise, Duration = 0f },
            };
            Engine.RegisterAsset("bullet/Staged", prefab);
            BulletCmp bullet = Spawn("bullet/Staged", 16136, Vector3.zero);
            bullet.StartMoveBullet(Vector2.right);
            var staged = bullet.GetComponent<SequenceMove>();

            Assert.True(bullet.GetComponent<AccelerateMove>().enabled);
            Assert.False(bullet.GetComponent<LinearMove>().enabled);
            Engine.RunUntil(() => Time.time >= 1f, 600);
            // Half a second at 10 more a second, then the cruise keeps the 13 it was handed.
            Assert.True(bullet.GetComponent<LinearMove>().enabled);
            Assert.False(bullet.GetComponent<AccelerateMove>().enabled);
            Assert.InRange(staged.GetVelocity().x, 12.7f, 13.3f);
            Engine.RunUntil(() => Time.time >= 1.5f, 600);
            Assert.InRange(staged.GetVelocity().x, 12.7f, 13.3f);
        }
    
        [Fact]
        public void SpeedChangeInFlightKeepsTheRangeLeftToFly()
        {
            Part5World.Reset();
            BulletCmp bullet = Spawn("bullet/Bullet16136", 16136, Vector3.zero);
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
        public void ParabolaAndSpiralStepTheirBodyEachFixedStepAlongTheirPath()
        {
            Part5World.Reset();
            Engine.RegisterAsset("bullet/Lob", Part5World.BulletPrefab<ParabolaMove>("Lob"));
            Engine.RegisterAsset("bullet/Coil", Part5World.BulletPrefab<SpiralMove>("Coil"));
            int steps = 0;
            System.Action count = () => steps++;
            Engine.OnFixedUpdate += count;
            try
            {
                // Thrown as the boss abilities throw it: 6 along in 1 second, height on -z.
                BulletCmp lob = Spawn("bullet/Lob", 16136, Vector3.zero);
                int landed = 0;
                lob.GetComponent<ParabolaMove>().Move(Vector2.right, 6f, 1f, _ => landed++);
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

                // The spiral flies at its config speed 8 with a force of 150 along its local up each step.
                BulletCmp coil = Spawn("bullet/Coil", 16136, Vector3.zero);
                coil.StartMoveBullet(Vector2.right);
                steps = 0;
                var body = coil.GetComponent<Rigidbody2D>();
                Assert.Equal(1000f * dt, body.angularVelocity, 3);
                Engine.RunUntil(() => steps == 10, 60);
                Assert.InRange(Vector2.Distance(new Vector2(8f, 150f * dt * 10), body.velocity), 0f, 1e-3f);
                coil.GetComponent<SpiralMove>().OnExit();
                Assert.Equal(0f, body.angularVelocity);
            }
            finally
            {
                Engine.OnFixedUpdate -= count;
            }
        }

        [Fact]
        public void TracingBulletTurnsTowardItsTargetAtItsTurnRate()
        {
            Part5World.Reset();
            GameObject prefab = Part5World.BulletPrefab<TraceMove>("Homing");
            prefab.AddComponent<SearchTarget>();
            Engine.RegisterAsset("bullet/Homing", prefab);
            var target = new GameObject("Target");
            target.transform.position = new Vector3(0f, 20f, 0f);
            var targetController = target.AddComponent<UnitController>();
            target.AddComponent<ModelCmp>();
            targetController.Init(new Unit2(1, UnitKind2.Creep, UnitKind.Creep));
            BulletCmp bullet = Spawn("bullet/Homing", 16136, Vector3.zero);
            bullet.StartMoveBullet(Vector2.right);
            var trace = bullet.GetComponent<TraceMove>();
            trace.Target = targetController.Data;
            var body = bullet.GetComponent<Rigidbody2D>();

            // 180 degrees a second: a quarter turn to face the target takes about half a second.
            Engine.RunFrames(15);
            float early = Vector2.Angle(Vector2.up, body.velocity);
            Assert.InRange(early, 1f, 89f);
            Engine.RunFrames(60);
            Assert.InRange(Vector2.Angle(target.transform.position - bullet.transform.position, body.velocity), 0f, 12f);
            Assert.Equal(8f, body.velocity.magnitude, 2);
        }
    }
}
