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
        private static UnitController Creep(Vector3 position, int health, UnitKind team = UnitKind.Creep)
        {
            var go = new GameObject("Creep");
            go.tag = Tags.UnitTag;
            go.layer = GameLayers.BodyLayer;
            go.transform.position = position;
            go.AddComponent<CircleCollider2D>();
            var controller = go.AddComponent<UnitController>();
            go.AddComponent<HealthCmp>();
            go.AddComponent<HurtHealthCmp>();
            var unit = new Unit2(1, UnitKind2.Creep, team);
            unit.AddComponent(new Health2(health));
            controller.Init(unit);
            return controller;
        }

        private static BulletCmp Fire(int bulletId, Unit2 owner, Vector3 from, Vector2 direction, float damage)
        {
            UnitController spawned = Singleton<UnitSpawnRoot>.Instance.SpawnUnit("bullet/Bullet" + bulletId, bulletId, owner.Team, from);
            spawned.Owner = owner;
            var bullet = spawned.GetComponent<BulletCmp>();
            bullet.Damage = damage;
            bullet.StartMoveBullet(direction);
            return bullet;
        }

        [Fact]
        public void PlainBulletDamagesTheUnitItTouchesAndDies()
        {
            Part5World.Reset();
            var hero = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            UnitController creep = Creep(new Vector3(2f, 0f, 0f), 30);
            BulletCmp bullet = Fire(16137, hero, Vector3.zero, Vector2.right, 10f);

            HitResult result = bullet.GetComponent<BulletCollisionCmp>().Collision(creep.GetComponent<Collider2D>());
            Engine.RunFrames(1);

            Assert.Equal(HitResult.Hitted, result);
            Assert.Equal(20, creep.GetComponent<HealthCmp>().UnitData.Current);
            Assert.False(bullet.gameObject.activeSelf);
        }
    
        [Fact]
        public void BulletPassesOverUnitsOfItsOwnTeam()
        {
            Part5World.Reset();
            var hero = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            UnitController friend = Creep(new Vector3(2f, 0f, 0f), 30, UnitKind.Hero);
            BulletCmp bullet = Fire(16137, hero, Vector3.zero, Vector2.right, 10f);

            Assert.Equal(HitResult.NotHit, bullet.GetComponent<BulletCollisionCmp>().Collision(friend.GetComponent<Collider2D>()));
            Assert.Equal(30, friend.GetComponent<HealthCmp>().UnitData.Current);
            Assert.True(bullet.gameObject.activeSelf);
        }

        [Fact]
        public void PiercingBulletHurtsEveryUnitItTouchesOnceAndFliesOn()
        {
            Part5World.Reset();
            var hero = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            UnitController first = Creep(new Vector3(2f, 0f, 0f), 30);
            UnitController second = Creep(new Vector3(4f, 0f, 0f), 30);
            // Bullet 16101 has PierceType 2: it starts piercing.
            BulletCmp bullet = Fire(16101, hero, Vector3.zero, Vector2.right, 10f);
            var collision = bullet.GetComponent<BulletCollisionCmp>();

            Assert.Equal(HitResult.Pierce, collision.Collision(first.GetComponent<Collider2D>()));
            Assert.Equal(HitResult.Pierce, collision.Collision(second.GetComponent<Collider2D>()));
            // A unit it already pierced is not hit again on a later contact.
            Assert.Equal(HitResult.NotHit, collision.Collision(first.GetComponent<Collider2D>()));
            Engine.RunFrames(1);

            Assert.Equal(20, first.GetComponent<HealthCmp>().UnitData.Current);
            Assert.Equal(20, second.GetComponent<HealthCmp>().UnitData.Current);
            Assert.True(bullet.gameObject.activeSelf);
        }

        [Fact]
        public void ChainingBulletTurnsToTheNearestUnitNotYetHit()
        {
            Part5World.Reset();
            var hero = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            UnitController first = Creep(new Vector3(2f, 0f, 0f), 30);
            Creep(new Vector3(2f, 6f, 0f), 30);
            UnitController near = Creep(new Vector3(2f, -3f, 0f), 30);
            BulletCmp bullet = Fire(16137, hero, new Vector3(2f, 0f, 0f), Vector2.right, 10f);
            bullet.EnableChaining();
            bullet.GetComponent<BulletUnitCollisionCmp>().FindDamagedUnitCmp();

            Assert.Equal(HitResult.Pierce2, bullet.GetComponent<BulletCollisionCmp>().Collision(first.GetComponent<Collider2D>()));
            Vector3 velocity = bullet.MoveBehaviour.GetVelocity();
            Assert.InRange(Vector2.Angle(Vector2.down, velocity), 0f, 0.5f);
            Assert.Equal(8f, velocity.magnitude, 3);
            Assert.Equal(20, first.GetComponent<HealthCmp>().UnitData.Current);
            Assert.True(bullet.gameObject.activeSelf);
        }

        private static Collider2D Wall(Vector3 position)
        {
            var wall = new GameObject("Wall");
            wall.tag = Tags.ObjectTag;
            wall.transform.position = position;
            var box = wall.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 10f);
            return box;
        }

        [Fact]
        public void WallStopsAPlainBulletAndReflectsABouncingOne()
        {
            Part5World.Reset();
            var hero = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            Collider2D wall = Wall(new Vector3(3f, 0f, 0f));
            BulletCmp plain = Fire(16137, hero, new Vector3(2.4f, 0f, 0f), Vector2.right, 10f);
            BulletCmp bouncing = Fire(16137, hero, new Vector3(2.4f, 0.5f, 0f), Vector2.right, 10f);
            bouncing.EnableBounce();

            Assert.Equal(HitResult.Hitted, plain.GetComponent<BulletCollisionCmp>().Collision(wall));
            Assert.Equal(HitResult.Bounce, bouncing.GetComponent<BulletCollisionCmp>().Collision(wall));
            Engine.RunFrames(1);

            Assert.False(plain.gameObject.activeSelf);
            Assert.True(bouncing.gameObject.activeSelf);
            Vector3 velocity = bouncing.MoveBehaviour.GetVelocity();
            Assert.Equal(-8f, velocity.x, 3);
        }
    
        [Fact]
        public void ExplodingBulletLeavesAHitEffectThatEndsAndGoesBackToItsPool()
        {
            Part5World.Reset();
            var hero = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            Collider2D wall = Wall(new Vector3(3f, 0f, 0f));
            BulletCmp bullet = Fire(16150, hero, new Vector3(2.4f, 0f, 0f), Vector2.right, 10f);

            Assert.Equal(HitResult.Hitted, bullet.GetComponent<BulletCollisionCmp>().Collision(wall));
            TrashManRecycleBin bin = TrashMan.recycleBinForGameObjectName("weapon/BulletHitCreepEffect");
            Assert.NotNull(bin);
            Assert.Equal(0, bin.InactiveCount);
            Engine.RunFrames(20);
            Assert.Equal(0, bin.InactiveCount);

            // The effect lasts its particle system's half second, then is pooled.
            Engine.RunFrames(20);
            Assert.Equal(1, bin.InactiveCount);
            Assert.False(bullet.gameObject.activeSelf);
        }
    }
}
