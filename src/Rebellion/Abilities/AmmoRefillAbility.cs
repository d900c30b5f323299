/*
 * Checks the gun in each target unit's first weapon slot against configured ammo thresholds and
 * passes the results to the comparison branches inherited from CompareBranch. Targets are resolved
 * into a pooled list, which is returned to the pool after the loop.
 */
using KVLib;
using Rebellion.Item;
using Rebellion.Util;
using Utils;
using System.Collections.Generic;

namespace Rebellion.Abilities
{
    public class AmmoRefillAbility : CompareBranch
    {
        /// <summary>
        /// Defaults to 0, so the count comparison runs unless the config sets a negative Ammo;
        /// percent starts at -1, so its check runs only when Percent is configured.
        /// </summary>
        private int ammo;
        private float percent = -1f;

        public AmmoRefillAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetInt(config["Ammo"], ref ammo);
            owner.TryGetFloat(config["Percent"], ref percent);
        }

        public override void Execute(Unit2 unit = null)
        {
            List<AbilityTarget> targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, unit);
            foreach (AbilityTarget target in targets)
            {
                if (target.Kind == AbilityTarget.TargetKind.Unit)
                {
                    Unit2 targetUnit = target.TargetUnit;
                    // Only slot 0 is checked, and targets whose weapon there is not a GunItem are
                    // skipped.
                    WeaponItem weapon = targetUnit.GetSceneComponent<WeaponCmp>().GetWeapon(0);
                    if (weapon != null && weapon is GunItem)
                    {
                        GunItem gun = weapon as GunItem;
                        if (ammo >= 0)
                        {
                            RunIntComparison(gun.Ammo, ammo, targetUnit);
                        }

                        if (percent >= 0f)
                        {
                            // Unlike the armor and health checks, this is not scaled by 100, so
                            // Percent is compared against Ammo divided by MaxAmmo directly.
                            float ammoRatio = gun.Ammo / gun.MaxAmmo;
                            RunFloatComparison(ammoRatio, percent, targetUnit);
                        }
                    }
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }
    }
}
