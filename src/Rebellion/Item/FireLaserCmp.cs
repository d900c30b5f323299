/*
 * Drives a laser weapon through one persistent beam bullet, spawned in Init and parented to the
 * fire point. Each Fire restarts and sizes the beam, then resets and reapplies its crit and
 * element flags. It then aims the beam, sets its damage and raises the owner's ability events.
 * Fire does not call FireCmp.Fire, so no recoil or camera shake applies.
 */
using UnityEngine;

namespace Rebellion.Item
{
    public class FireLaserCmp : FireCmp, IUnequipListener
    {
        //Bullet 
        LaserBulletBaseCmp _bulletCmp;

        //Ability
        AmountProperty _modifier;

        public override void Init(WeaponItem itemData, Unit2 controller)
        {
            //Ability
            _modifier = new AmountProperty(0.15f);
            itemData.SetProperty(_modifier);

            base.Init(itemData, controller);

            UnitKind owner = controller.Team;
            // Relies on base.Init having loaded BulletInfo through BulletId.
            UnitController controller2 = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(BulletInfo.Prefab, _buleltId, owner, _firepoint.transform.position);
            controller2.Owner = controller;
            controller2.transform.SetParent(_firepoint);

            //Make sure bullet only one
            _bulletCmp = controller2.GetComponent<LaserBulletBaseCmp>();
            _bulletCmp.InitBullet(itemData);

            //Never die until appliance is dump
            var diecmp = _bulletCmp.GetComponent<DeathComponent>();
            if (diecmp != null)
                diecmp.DestoryOnDeath = false;
        }

        public override void Fire()
        {
            //Let's show effect!
            if (HasEffect)
                Effect.Show();

            _bulletCmp.StartLife();

            _bulletCmp.Width = Scale * _modifier.Amount;

            // The type is reset before this shot's crit and element flags are applied.
            _bulletCmp.ResetBulletType();

            bool isCrit = false;
            int adddmg = 100;
            if (HasCrit)
            {
                isCrit = Crit.IsCritical(true);
                adddmg = Crit.GetCritMultiplier();
            }

            if (isCrit)
            {
                _bulletCmp.EnableCritical();
            }

            var dir = CalcShootDirection();
            // Atan2 gives radians, converted to degrees for the beam's z rotation.
            _bulletCmp.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);

            _bulletCmp.Damage = Damage.GetBaseDamage();
            _bulletCmp.addDamage = Damage.GetDamage(isCrit, (int)adddmg) - _bulletCmp.Damage;

            if (HasCrit)
            {
                if (Crit.IsFire(true))
                    _bulletCmp.EnableFire();

                if (Crit.IsPoison(true))
                    _bulletCmp.EnablePoison();

                if (Crit.IsIce(true))
                    _bulletCmp.EnableIce();
            }

            var bullet = _bulletCmp.GetComponent<UnitController>();
            ApplyAbilities(bullet.Data);
            ApplyAbilitiesWithOrdinal(bullet.Data);
        }

        /// <summary>
        /// Stops the beam when the weapon is unequipped.
        /// </summary>
        public void OnUnequip(Unit2 unit)
        {
            _bulletCmp.InterruptShine();
        }
    }
}
