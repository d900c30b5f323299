using KVLib;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Fires the caster's weapons through each weapon item's FireCmp. It fires either the one slot
    /// named by WeaponIndex or, when the index is negative, every occupied slot from 0 to 4. Each
    /// weapon is mapped to its item through InstanceIdRegistry. Empty slots and items without a
    /// FireCmp are skipped.
    /// </summary>
    public sealed class WeaponFireAbility : AbilityAction2
    {
        /// <summary>
        /// Starts at -1, so a config without a valid WeaponIndex fires every weapon.
        /// </summary>
        private int weaponIndex = -1;

        public WeaponFireAbility(string name, KeyValue data, AbilityBase ability) : base(name, data, ability)
        {
            ValueReader.ReadInt(data["WeaponIndex"], ref weaponIndex);
        }

        public override void Execute(Unit2 target = null)
        {
            var weaponCmp = context.GetCasterUnit().GetSceneComponent<WeaponCmp>();

            // A caster without a WeaponCmp fires nothing.
            if (weaponCmp)
            {
                if (weaponIndex > -1)
                {
                    var weapon = weaponCmp.GetWeapon(weaponIndex);
                    if (weapon != null)
                    {
                        var fireCmp = Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId).GetComponent<Item.FireCmp>();
                        if (fireCmp)
                        {
                            fireCmp.Fire();
                        }
                    }
                }
                else
                {
                    // Only slots 0 to 4 are scanned, so a weapon in a higher slot is fired only
                    // when its index is set explicitly.
                    for (var i = 0; i < 5; i++)
                    {
                        var weapon = weaponCmp.GetWeapon(i);
                        if (weapon != null)
                        {
                            var fireCmp = Singleton<InstanceIdRegistry>.Instance.GetItem(weapon.InstanceId).GetComponent<Item.FireCmp>();
                            if (fireCmp)
                            {
                                fireCmp.Fire();
                            }
                        }
                    }
                }
            }
        }
    }
}
