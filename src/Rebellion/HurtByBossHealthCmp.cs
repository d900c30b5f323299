/*
 * Health-based damage receiver that accepts hits only from bosses or boss organs, on top of the
 * usual base checks.
 */
using UnityEngine;

namespace Rebellion
{
    public class HurtByBossHealthCmp : HurtHealthCmp
    {
        public override bool CanTakeDamage(Unit2 attacker, DamageInfo damageInfo)
        {
            return (attacker.Kind == UnitKind2.Boss || attacker.Kind == UnitKind2.BossOrgan) &&
                   base.CanTakeDamage(attacker, damageInfo);
        }
    }
}
