using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// A gun from the weapon config, held by a hero, fires the bullet that its config row names.
    /// </summary>
    [Collection("Engine")]
    public class WeaponFireTests
    {
        private static UnitController Hero(float damage)
        {
            var go = new GameObject("Hero");
            go.AddComponent<UnitModifierCmp>();
            var controller = go.AddComponent<UnitController>();
            go.AddComponent<AbilityCmp>();
            go.AddComponent<DeathComponent>();
            go.AddComponent<ModelCmp>();
            var hero = new Unit2(1, UnitKind2.Hero, UnitKind.Hero);
            Damage2 stat = hero.GetOrAddComponent<Damage2>();
            stat.Base = stat.Value = damage;
            hero.GetOrAddComponent<AttackSpeedStat>();
            controller.Init(hero);
            return controller;
        }

        [Fact]
        public void GunFromConfigFiresTheBulletOfItsRowWithTheHoldersDamage()
        {
            Part5World.Reset();
            UnitController hero = Hero(6f);
            // Row 11001: the rifle, bullet 16137, 6 degrees of drift.
            var rifle = new GunItem(ConfigManager.Instance.GetWeaponItemData(11001) as GunData, 1, ItemQuality.white, 0);
            GameObject weapon = Object.Instantiate(AssetBundleManager.LoadAsset<GameObject>(rifle.Prefab), hero.transform);
            var controller = weapon.GetComponent<WeaponController>();
            controller.Init(rifle, hero.Data);

            controller.Attack(null, null);

            var bullets = Part5World.LiveBullets();
            BulletCmp bullet = Assert.Single(bullets);
            Assert.Equal(16137, bullet.BulletId);
            Assert.Equal(6f, bullet.Damage);
            Assert.Same(hero.Data, bullet.Controller.Owner);
            Vector2 velocity = bullet.MoveBehaviour.GetVelocity();
            Assert.Equal(8f, velocity.magnitude, 3);
            Assert.InRange(Vector2.Angle(Vector2.right, velocity), 0f, 6.01f);
            Assert.True(controller.IsCoolingDown);
        }
    }
}
