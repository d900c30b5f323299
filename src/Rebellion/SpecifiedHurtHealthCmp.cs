/*
 * A health component that takes damage only from hits matching the filters selected in Item. Each
 * set flag compares one attacker or damage property with its configured value, and the base class
 * check must pass as well; with no flag set, every hit the base accepts gets through.
 */
using System;

namespace Rebellion
{
    public class SpecifiedHurtHealthCmp : HurtHealthCmp
    {
        [Flags]
        public enum HurtFilter
        {
            UnitType = 1,
            UnitId = 1 << 1,
            IsMelee = 1 << 2,
            DamageType = 1 << 3,
        }

        public HurtFilter Item;
        public UnitKind2 UnitType;
        public int UnitId;
        public bool IsMelee;
        public DamageKind DamageType;

        public override bool CanTakeDamage(Unit2 attacker, DamageInfo damageData)
        {
            // Flags combine with AND: Item = UnitType | DamageType (value 9) accepts only hits
            // from an attacker of that kind dealing that damage type.
            bool ret = true;
            if ((Item & HurtFilter.UnitType) != 0)
            {
                ret = ret && attacker.Kind == UnitType;
            }

            if ((Item & HurtFilter.UnitId) != 0)
            {
                // UnitId is compared with the attacker's Rank.
                ret = ret && attacker.Rank == UnitId;
            }

            if ((Item & HurtFilter.IsMelee) != 0)
            {
                // The IsMelee flag is tested against the hit's IsCrit value.
                ret = ret && damageData.IsCrit == IsMelee;
            }

            if ((Item & HurtFilter.DamageType) != 0)
            {
                ret = ret && damageData.DamageType == DamageType;
            }

            return ret && base.CanTakeDamage(attacker, damageData);
        }
    }
}
