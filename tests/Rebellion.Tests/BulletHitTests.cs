/*
 * Each test spawns a bullet, sets its damage and direction, then calls its collision component's
 * Collision by hand on a creep's body collider or on a hand-built wall box, and checks the
 * returned HitResult. Health and the bullet's active state are read only after a frame has run.
 */
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// A bullet spawned from its config touches a unit or a wall, and the hit resolves by the bullet's rules.
    /// </summary>
    [Collection("Engine")]
    public class BulletHitTests
    {
        // Creep 1001: the slime (creep/slime), 10 health, no armour.
        private static UnitController Creep(Vector3 position, UnitKind team = UnitKind.Creep) => GameRun.Creep(1001, position, team);

        /// <summary>What a bullet touches of a unit: its body collider, tagged Unit.</summary>
        private static Collider2D Body(UnitController unit) => unit.transform.Find("Model/Body").GetComponent<Collider2D>();

        /// <summary>
        /// A creep starts at 10 health, so one hit of 4 leaves 6.
        /// </summary>
        private static int Health(UnitController unit) => unit.GetComponent<HealthCmp>().UnitData.Current;

        private static BulletCmp Fire(int bulletId, Vector3 from, Vector2 direction, float damage)
        {
            // The prefab path is built from the bullet id, and the bullet spawns on the Hero team,
            // which decides which units it passes over.
            UnitController spawned = Singleton<UnitSpawnRoot>.Instance.SpawnUnit("bullet/Bullet" + bulletId, bulletId, UnitKind.Hero, from);
            spawned.Owner = GameRun.Hero.Data;
            var bullet = spawned.GetComponent<BulletCmp>();
            // Damage is set after spawning, so every test here deals a known 4.
            bullet.Damage = damage;
            bullet.StartMoveBullet(direction);
            return bullet;
        }

        [Fact]
        public void PlainBulletDamagesTheUnitItTouchesAndDies()
        {
            GameRun.Run();
            UnitController creep = Creep(new Vector3(2f, 0f, 0f));
            BulletCmp bullet = Fire(16137, Vector3.zero, Vector2.right, 4f);

            // Collision is called directly instead of waiting for a physics contact, so its result
            // is known at once.
            HitResult result = bullet.GetComponent<BulletCollisionCmp>().Collision(Body(creep));
            Engine.RunFrames(1);

            Assert.Equal(HitResult.Hitted, result);
            // 10 - 4 = 6.
            Assert.Equal(6, Health(creep));
            Assert.False(bullet.gameObject.activeSelf);
        }
    
        [Fact]
        public void BulletPassesOverUnitsOfItsOwnTeam()
        {
            GameRun.Run();
            // The creep is put on the Hero team, the same team as the bullet.
            UnitController friend = Creep(new Vector3(2f, 0f, 0f), UnitKind.Hero);
            BulletCmp bullet = Fire(16137, Vector3.zero, Vector2.right, 4f);

            Assert.Equal(HitResult.NotHit, bullet.GetComponent<BulletCollisionCmp>().Collision(Body(friend)));
            Assert.Equal(10, Health(friend));
            // A NotHit leaves the bullet flying.
            Assert.True(bullet.gameObject.activeSelf);
        }

        [Fact]
        public void PiercingBulletHurtsEveryUnitItTouchesOnceAndFliesOn()
        {
            GameRun.Run();
            UnitController first = Creep(new Vector3(2f, 0f, 0f));
            UnitController second = Creep(new Vector3(4f, 0f, 0f));
            // Bullet 16101 has PierceType 2: it starts piercing.
            BulletCmp bullet = Fire(16101, Vector3.zero, Vector2.right, 4f);
            var collision = bullet.GetComponent<BulletCollisionCmp>();

            Assert.Equal(HitResult.Pierce, collision.Collision(Body(first)));
            Assert.Equal(HitResult.Pierce, collision.Collision(Body(second)));
            // A unit it already pierced is not hit again on a later contact.
            Assert.Equal(HitResult.NotHit, collision.Collision(Body(first)));
            Engine.RunFrames(1);

            // Each creep lost 4 only once, even though the first was touched twice.
            Assert.Equal(6, Health(first));
            Assert.Equal(6, Health(second));
            Assert.True(bullet.gameObject.activeSelf);
        }

        [Fact]
        public void ChainingBulletTurnsToTheNearestUnitNotYetHit()
        {
            GameRun.Run();
            UnitController first = Creep(new Vector3(2f, 0f, 0f));
            Creep(new Vector3(2f, 6f, 0f));
            UnitController near = Creep(new Vector3(2f, -3f, 0f));
            // The bullet starts on the first creep, so the chain's nearest remaining target is
            // picked from there.
            BulletCmp bullet = Fire(16137, new Vector3(2f, 0f, 0f), Vector2.right, 4f);
            // Chaining is switched on and FindDamagedUnitCmp is called before the hit.
            bullet.EnableChaining();
            bullet.GetComponent<BulletUnitCollisionCmp>().FindDamagedUnitCmp();

            Assert.Equal(HitResult.Pierce2, bullet.GetComponent<BulletCollisionCmp>().Collision(Body(first)));
            Vector3 velocity = bullet.MoveBehaviour.GetVelocity();
            // The creep 3 units below is nearer than the one 6 above, so the bullet turns to point
            // down, within half a degree.
            Assert.InRange(Vector2.Angle(Vector2.down, velocity), 0f, 0.5f);
            // The turn keeps row 16137's speed of 8.
            Assert.Equal(8f, velocity.magnitude, 3);
            Assert.Equal(6, Health(first));
            Assert.True(bullet.gameObject.activeSelf);
        }

        /// <summary>
        /// A wall as the map's collider boxes stand (tag Object). The shipped rooms carry none to take: their tileset has no
        /// tile collision and their layers no Collider2D child for MapSystem.ShiftTilesAndRebuildColliders to fill.
        /// </summary>
        private static Collider2D Wall(Vector3 position)
        {
            var wall = new GameObject("Wall");
            wall.tag = Tags.ObjectTag;
            wall.transform.position = position;
            var box = wall.AddComponent<BoxCollider2D>();
            // A box 1 wide and 10 high centred at x = 3 spans x 2.5 to 3.5, so bullets at y 0 and
            // 0.5 both meet its left face.
            box.size = new Vector2(1f, 10f);
            return box;
        }

        [Fact]
        public void WallStopsAPlainBulletAndReflectsABouncingOne()
        {
            GameRun.Run();
            Collider2D wall = Wall(new Vector3(3f, 0f, 0f));
            BulletCmp plain = Fire(16137, new Vector3(2.4f, 0f, 0f), Vector2.right, 4f);
            // The bouncing bullet starts 0.5 higher than the plain one.
            BulletCmp bouncing = Fire(16137, new Vector3(2.4f, 0.5f, 0f), Vector2.right, 4f);
            bouncing.EnableBounce();

            Assert.Equal(HitResult.Hitted, plain.GetComponent<BulletCollisionCmp>().Collision(wall));
            Assert.Equal(HitResult.Bounce, bouncing.GetComponent<BulletCollisionCmp>().Collision(wall));
            Engine.RunFrames(1);

            Assert.False(plain.gameObject.activeSelf);
            Assert.True(bouncing.gameObject.activeSelf);
            Vector3 velocity = bouncing.MoveBehaviour.GetVelocity();
            // Reflecting off a vertical face flips x: the rightward speed of 8 becomes -8.
            Assert.Equal(-8f, velocity.x, 3);
        }
    
        [Fact]
        public void ExplodingBulletLeavesAHitEffectThatEndsAndGoesBackToItsPool()
        {
            GameRun.Run();
            Collider2D wall = Wall(new Vector3(3f, 0f, 0f));
            BulletCmp bullet = Fire(16150, new Vector3(2.4f, 0f, 0f), Vector2.right, 4f);

            Assert.Equal(HitResult.Hitted, bullet.GetComponent<BulletCollisionCmp>().Collision(wall));
            // The effect's pool is found by its prefab name, and it exists once the hit has
            // happened.
            TrashManRecycleBin bin = TrashMan.recycleBinForGameObjectName("weapon/BulletHitCreepEffect");
            Assert.NotNull(bin);
            // No effect is inactive in the bin yet, because the one just spawned is still playing.
            Assert.Equal(0, bin.InactiveCount);
            Engine.RunFrames(20);
            // After 20 frames the effect is still playing.
            Assert.Equal(0, bin.InactiveCount);

            // The effect lasts its particle system's half second, then is pooled.
            Engine.RunFrames(20);
            // After 40 frames the single effect has gone back to the bin.
            Assert.Equal(1, bin.InactiveCount);
            Assert.False(bullet.gameObject.activeSelf);
        }
    }
}
