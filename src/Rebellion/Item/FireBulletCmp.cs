/*
 * Fires projectile bullets. Fire rolls critical hits and reads an optional LevelProperty to fan
 * several bullets around the aim direction. It spawns each bullet through SpawnBullet, then uses
 * one ammo. SpawnBullet sets each bullet's flags and damage from CritCmp, WeaponDamageCmp and the
 * owner's statuses, starts it moving and raises the owner's ability events on it.
 * FireBulletWidthDelayMove spawns a single bullet now and starts it moving after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion.Item
{
    public class FireBulletCmp : FireCmp, IChargeable
    {
        /// <summary>
        /// Stored by Init; Fire checks its controller for the NoCostAmmo status.
        /// </summary>
        protected Unit2 OwnerUnit;

        public override void Init(WeaponItem itemData, Unit2 controller)
        {
            base.Init(itemData, controller);

            OwnerUnit = controller;
        }
        public override void Fire()
        {
            base.Fire();

            int count = 1;
            float theta = 0;

            bool isCrit = false;

            if (HasCrit)
                isCrit = Crit.IsCritical(true);

            // MaxLevel gives the bullet count and MaxValue the angle in degrees between
            // neighbouring bullets. The gap is capped at a full circle divided by the count, so
            // MaxLevel 4 with MaxValue 120 is capped at 90 degrees.
            var bulletMod = weaponController.Data.GetProperty<LevelProperty>();
            if (bulletMod != null)
            {
                count = bulletMod.MaxLevel;
                theta = bulletMod.MaxValue * Mathf.Deg2Rad;

                float maxTheta = (Mathf.PI * 2) / count;
                if (theta > maxTheta)
                    theta = maxTheta;
            }

            Vector2 shootDir = CalcShootDirection();
            // A single bullet uses the critical roll made above; in a fan, each bullet gets its
            // own roll.
            if (count == 1)
            {
                SpawnBullet(Firepoint.transform.position, shootDir, isCrit);
            }
            else
            {
                // Starts half the total spread before the aim angle so the fan is centred on it.
                // With an aim of 0, three bullets 20 degrees apart fly at -20, 0 and 20; four
                // bullets capped at 90 fly at -135, -45, 45 and 135.
                float startTheta = -theta * (count - 1) / 2 + Mathf.Atan2(shootDir.y, shootDir.x);
                for (int i = 0; i < count; ++i)
                {
                    if (HasCrit)
                        isCrit = Crit.IsCritical(true);
                    else
                        isCrit = false;

                    Vector2 dir = new Vector2(Mathf.Cos(startTheta), Mathf.Sin(startTheta));
                    SpawnBullet(Firepoint.transform.position, dir, isCrit);
                    startTheta += theta;
                }
            }

            // One ammo per Fire, however many bullets the fan has.
            if (HasAmmoMeter && !OwnerUnit.GetController().Data.HasStatus(UnitState2.NoCostAmmo))
                AmmoMeter.Consume(1);
        }

        protected void SpawnBullet(Vector3 pos, Vector2 dir, bool isCrit)
        {
            if (HasEffect)
                Effect.Show();

            UnitController unitController = SpawnUnit(pos);
            // Each projectile is its own unit and is destroyed on death, unlike the single reused
            // bullet of the laser and particle weapons.
            unitController.GetComponent<DeathComponent>().DestoryOnDeath = true;
            unitController.Owner = weaponController.Owner;

            var bullet = unitController.GetComponent<BulletCmp>();
            bullet.InitBullet(weaponController.Data);

            ///setup bullet damage
            float adddmg = 100;
            if (HasCrit)
                adddmg = Crit.GetCritMultiplier();

            ///Apply bullet flags
            if (isCrit)
            {
                bullet.EnableCritical();
                if (weaponController.Owner.HasStatus(UnitState2.PierceOnCritilcal))
                    bullet.EnablePierce();
            }

            if (weaponController.Owner.HasStatus(UnitState2.PopUpBullet))
                bullet.EnableChaining();

            bullet.Damage = Damage.GetBaseDamage();
            // addDamage holds only the part above base: GetDamage with the critical flag and
            // multiplier (100 without a CritCmp), minus the base damage.
            bullet.addDamage = Damage.GetDamage(isCrit, (int)adddmg) - bullet.Damage;

            // Fire, poison and ice are each rolled separately per bullet, apart from the critical
            // roll.
            if (HasCrit)
            {
                if (Crit.IsFire(true))
                    bullet.EnableFire();

                if (Crit.IsPoison(true))
                    bullet.EnablePoison();

                if (Crit.IsIce(true))
                    bullet.EnableIce();
            }
            bullet.StartMoveBullet(dir);
            bullet.AdjustShadowPosition(GunpointHeight);
            ApplyAbilities(unitController.Data);
            ApplyAbilitiesWithOrdinal(unitController.Data);
        }

        /// <summary>
        /// Spawns the bullet prefab on the owner's team at pos, scaled uniformly by FireScale;
        /// subclasses extend this to adjust the spawned unit.
        /// </summary>
        protected virtual UnitController SpawnUnit(Vector3 pos)
        {
            UnitKind owner = weaponController.Data.Owner.Team;

            var unitController = Singleton<UnitSpawnRoot>.Instance.SpawnUnit(BulletInfo.Prefab, _buleltId, owner, pos);

            unitController.transform.localScale = new Vector3(Scale, Scale, Scale);

            return unitController;
        }

        /// <summary>
        /// Fire after delay. Since you have already made and saved the direction,
        /// firing will be done even if the user releases the finger while waiting.
        /// </summary>
        /// <param name="delay">if 0, Fire immediately</param>
        /// <param name="isJustConsume">if true, abilities are applied to the bullet</param>
        public void FireBulletWidthDelayMove(float delay = 0, bool isJustConsume = true)
        {
            // Direction and position are sampled now, so a delayed bullet still flies where the
            // weapon aimed at this moment.
            var dir = CalcShootDirection();
            Vector3 pos = Firepoint.transform.position;

            if (HasEffect)
                Effect.Show();

            UnitController unitController = SpawnUnit(pos);
            unitController.Owner = weaponController.Owner;

            var bullet = unitController.GetComponent<BulletCmp>();

            bullet.InitBullet(weaponController.Data as GunItem);

            ///This is an action that should be done after the delay.
            System.Action startAction = (() =>
            {
                bullet.StartMoveBullet(dir);
            });

            ///setup bullet damage
            bool isCrit = false;
            float adddmg = 100;
            if (HasCrit)
                adddmg = Crit.GetCritMultiplier();

            if (weaponController.Owner.HasStatus(UnitState2.PopUpBullet))
                bullet.EnableChaining();

            bullet.Damage = Damage.GetBaseDamage();
            bullet.addDamage = Damage.GetDamage(isCrit, (int)adddmg) - bullet.Damage;

            // The coroutine runs on this component; if its GameObject is deactivated or destroyed
            // before the delay ends, Unity stops it and the bullet never starts moving.
            if (delay > 0)
            {
                StartCoroutine(delayFunc(delay, startAction));
            }
            else
            {
                startAction();
            }

            bullet.AdjustShadowPosition(GunpointHeight);

            if(isJustConsume)
            {
                ApplyAbilities(unitController.Data);
                ApplyAbilitiesWithOrdinal(unitController.Data);
            }
        }

        /// <summary>
        /// Waits the delay in scaled game time, then runs func.
        /// </summary>
        private IEnumerator delayFunc(float delay, Action func)
        {
            yield return new WaitForSeconds(delay);

            func();
        }
    }
}
