/*
 * Before each shot copies the current charge percent into the damage and fire scales, resets the
 * charge to its base, then fires as a normal gun.
 */
using UnityEngine;

namespace Rebellion.Item
{
	[RequireComponent(typeof(ChargeCmp))]
	public sealed class ChargeGunCmp : GunCmp
	{
		private ChargeCmp _charge;
		private WeaponDamageCmp _weaponDamage;

		protected override void Awake()
		{
			base.Awake();
			_charge = GetComponent<ChargeCmp>();
			_weaponDamage = GetComponent<WeaponDamageCmp>();
		}

		public override void OnAttack()
		{
			_weaponDamage.DamageScale = _charge.ChargePercent;
			fireCmp.FireScale = _charge.ChargePercent;
			_charge.ResetPercent();
			base.OnAttack();
		}
	}
}
