/*
 * Computes weapon damage from the owner's Damage2 value times DamageScale, and reads the attack
 * interval from AttackSpeedStat. Init must run before any getter.
 */
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// 武器ダメージコンポーネント
	/// </summary>
	public sealed class WeaponDamageCmp : WeaponComponent, IChargeable
	{
		Damage2 _dmgCmp;
		AttackSpeedStat _attackCmp;

		float _damageScale = 1;

		public float DamageScale
		{
			set
			{
				_damageScale = value;
			}
		}

		public void Init(WeaponItem weaponData, Unit2 entity)
		{
			_dmgCmp = entity.FindComponent<Damage2>();
			_attackCmp = entity.FindComponent<AttackSpeedStat>();
		}

		public float GetDamage(bool isCritical, int multi)
		{
			if (!isCritical)
			{
				return _dmgCmp.Value * _damageScale;
			}
			else
			{
				// multi is a percentage divided as a float, so Value 20, multi 150 and scale 1
				// give 30.
				return _dmgCmp.Value * (multi / 100.0f) * _damageScale;
			}
		}

		public float GetBaseDamage()
		{
			return _dmgCmp.Value * _damageScale;
		}

		public float GetAttackInterval()
		{
			return _attackCmp.Value;
		}
	}
}
