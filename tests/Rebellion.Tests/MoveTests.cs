using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Movers step their object frame by frame in the stand-in's loop.
    /// </summary>
    [Collection("Engine")]
    public class MoveTests
    {
        // Parabola is a bare component that no prefab or code of the game adds: a plain host carries it.
        [Fact]
        public void ParabolaArcsUpAndLandsOnTheOffsetThenCallsBackOnce()
        {
            Engine.Reset();
            Engine.FrameTime = 0.0625f;
            var go = new GameObject("Drop");
            var parabola = go.AddComponent<Parabola>();
            int finished = 0;
            parabola.Move(new Vector2(4f, 0f), 1f, () => finished++);

            Engine.RunFrames(8);
            // Half way: 2 units along and near the peak g * t^2 / 8 = 1.225 above the line.
            Assert.InRange(go.transform.position.x, 1.9f, 2.1f);
            Assert.InRange(go.transform.position.y, 1.1f, 1.3f);
            Assert.Equal(0, finished);

            Engine.RunFrames(12);
            Assert.InRange(go.transform.position.x, 3.9f, 4.1f);
            Assert.InRange(go.transform.position.y, -0.05f, 0.05f);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void LeftwardParabolaStillBulgesUp()
        {
            Engine.Reset();
            Engine.FrameTime = 0.0625f;
            var go = new GameObject("Drop");
            go.AddComponent<Parabola>().Move(new Vector2(-4f, 0f), 1f, null);
            Engine.RunFrames(8);
            Assert.InRange(go.transform.position.x, -2.1f, -1.9f);
            Assert.True(go.transform.position.y > 1f);
        }

        /// <summary>The bee's orbiting bullet 16075 from its row's prefab, round a point as the bee's body stands for it.</summary>
        private static (Transform moon, CircularMove move) NewOrbit(bool rotateByVelocity)
        {
            GameRun.Run();
            var center = new GameObject("Center").transform;
            var moon = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(ConfigManager.Instance.GetBulletData(16075).Prefab, 16075, UnitKind.Creep, new Vector3(2f, 0f, 0f)).transform;
            var move = moon.gameObject.GetComponent<CircularMove>();
            move.RotateAroundTransform = center;
            move.RotateSpeed = 90f;
            move.RotateByVelocity = rotateByVelocity;
            return (moon, move);
        }

        [Fact]
        public void CircularMoveOrbitsItsCenterAtItsSpeedAndDirection()
        {
            var (moon, _) = NewOrbit(rotateByVelocity: true);
            Engine.RunFrames(60);
            // 90 degrees a second for one second, anticlockwise: (2, 0) goes to (0, 2), turned with it.
            Assert.InRange(moon.position.x, -0.05f, 0.05f);
            Assert.InRange(moon.position.y, 1.95f, 2.05f);
            Assert.InRange(moon.eulerAngles.z, 89f, 91f);

            var (clockwise, move) = NewOrbit(rotateByVelocity: false);
            move.SetDirection(true);
            Engine.RunFrames(60);
            Assert.InRange(clockwise.position.y, -2.05f, -1.95f);
            // Without RotateByVelocity it orbits without turning.
            Assert.Equal(Quaternion.identity, clockwise.rotation);
        }
    }
}
