/*
 * Damage gate for boss parts: damage is refused while the unit data reports IsActive or holds
 * DamageImmue, which Invincible toggles; otherwise the base hurt logic applies.
 */
using System;
using UnityEngine;

namespace Rebellion
{
	[RequireComponent(typeof(DeathComponent))]
	public class BossHurtCmp : HurtHealthCmp
	{
		public HealthCmp HealthComponent
		{
			get
			{
				return health;
			}
			set
			{
				health = value;
			}
		}
		
		public event Action<Unit2> Died;
		
		public override bool CanTakeDamage(Unit2 attacker, DamageInfo damage)
		{
			if (controller.Data.IsActive)
			{
				return false;
			}
			if (controller.Data.HasStatus(UnitState2.DamageImmue))
			{
				return false;
			}
			return true;
		}

		public override bool TakeDamage(Unit2 attacker, DamageInfo damage)
		{
			return base.TakeDamage(attacker, damage);
		}
	}
}
