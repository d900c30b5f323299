/*
 * Fires a particle stream through one ParticleBulletCmp, spawned in Init, parented to the fire
 * point and kept after death for reuse. Each Fire restarts it and reapplies crit and element
 * flags. It then points it along the shot direction, sets its damage and raises the owner's
 * ability events. It shows no muzzle effect, uses no ammo and skips FireCmp.Fire's recoil and
 * shake.
 */
using UnityEngine;

namespace Rebellion.Item
{
    public class FireParticleCmp : FireCmp
    {
        private ParticleBulletCmp _particleCmp;

        public override void Init(WeaponItem itemData, Unit2 controller)
        {
            base.Init(itemData, controller);

            UnitKind owner = controller.Team;

            UnitController controller2 = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(BulletInfo.Prefab, _buleltId, owner, _firepoint.transform.position);
            controller2.Owner = controller;
            controller2.GetComponent<DeathComponent>().DestoryOnDeath = false;

            _particleCmp = controller2.GetComponent<ParticleBulletCmp>();
            _particleCmp.transform.SetParent(_firepoint);
            _particleCmp.DiscardAfterDead = false;
            _particleCmp.AttachedItem = itemData;
            _particleCmp.InitBullet(itemData);
        }

        public override void Fire()
        {
            _particleCmp.StartLife();
            // The type is reset each shot before this shot's flags are applied.
            _particleCmp.ResetBulletType();

            bool isCrit = false;
            int adddmg = 100;
            if (HasCrit)
            {
                isCrit = Crit.IsCritical(true);
                adddmg = Crit.GetCritMultiplier();
            }

            if (isCrit)
            {
                _particleCmp.EnableCritical();
            }

            Vector2 dir = CalcShootDirection();
            _particleCmp.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);

            _particleCmp.Damage = Damage.GetBaseDamage();
            // addDamage is the total from GetDamage minus the base damage; without a CritCmp the
            // multiplier passed is 100.
            _particleCmp.addDamage = Damage.GetDamage(isCrit, (int)adddmg) - _particleCmp.Damage;

            if (HasCrit)
            {
                if (Crit.IsFire(true))
                    _particleCmp.EnableFire();

                if (Crit.IsPoison(true))
                    _particleCmp.EnablePoison();

                if (Crit.IsIce(true))
                    _particleCmp.EnableIce();
            }

            var bullet = _particleCmp.GetComponent<UnitController>();
            ApplyAbilities(bullet.Data);
            ApplyAbilitiesWithOrdinal(bullet.Data);
        }
    }
}
