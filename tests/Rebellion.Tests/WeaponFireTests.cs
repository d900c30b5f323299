using Rebellion.Item;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// A gun from the weapon config, held by the run's hero, fires the bullet that its config row names.
    /// </summary>
    [Collection("Engine")]
    public class WeaponFireTests
    {
        [Fact]
        public void GunFromConfigFiresTheBulletOfItsRowWithTheHoldersDamage()
        {
            GameRun.Run();
            UnitController hero = GameRun.Hero;
            // Row 11002 of hero 10001: the pistol (weapon/pistol), bullet 16137, 3 degrees of drift.
            WeaponController pistol = hero.GetComponentInChildren<WeaponController>();
            Assert.Equal(11002, pistol.Data.Id);

            pistol.Attack(null, null);

            BulletCmp bullet = Assert.Single(GameRun.LiveBullets());
            Assert.Equal(16137, bullet.BulletId);
            float damage = hero.Data.FindComponent<Damage2>().Value;
            Assert.True(damage > 0f);
            Assert.Equal(damage, bullet.Damage);
            Assert.Same(hero.Data, bullet.Controller.Owner);
            Vector2 velocity = bullet.MoveBehaviour.GetVelocity();
            Assert.Equal(8f, velocity.magnitude, 3);
            // Within the drift of where the hero aims.
            Assert.InRange(Vector2.Angle(pistol.GetComponent<FireBulletCmp>().AimDirection, velocity), 0f, 3.01f);
            Assert.True(pistol.IsCoolingDown);
        }
    }
}
