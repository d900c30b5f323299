/*
 * Applies a sword hit to a touched unit. Process finds the unit's UnitController, checks it with
 * SwordCollisionCmp.Filter and requires a HurtBaseCmp. It then rolls critical and element effects
 * from the owner's CritCmp set in Init and builds a DamageInfo from WeaponDamageCmp. Next it
 * notifies the owner's AttackCmp, deals the damage, applies status effects and raises an event on
 * the owner's modifiers. It returns true only when damage was dealt.
 */
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// 剣で攻撃した時の挙動をまとめてるよー
	/// </summary>
	public sealed class SwordUnitCollisionCmp : WeaponComponent, IChargeable
	{
		SwordCollisionCmp _cmp;
		CritCmp _crit;
		bool _hasCrit;

		Unit2 _entity;
		WeaponDamageCmp _damage;

		protected override void Awake()
		{
			base.Awake();
			_cmp = GetComponent<SwordCollisionCmp>();
			_damage = GetComponent<WeaponDamageCmp>();
		}

		public void Init(WeaponItem weaponData, Unit2 entity)
		{
			_crit = entity.GetSceneComponent<CritCmp>();
			_hasCrit = _crit != null;

			_entity = entity;
		}

		/// <summary>
		/// ユニットに接触した
		/// </summary>
		/// <param name="gameObject"></param>
		public bool Process(GameObject gameObject)
		{
			// ダメージを受けた側
			var unit = gameObject.GetComponentInParent<UnitController>();
			// Each false return makes SwordCollisionCmp skip its explosion effect.
			if (!unit)
			{
				return false;
			}
			// フレンドリーファイアの可能性を考慮
			if (!_cmp.Filter(unit.Data))
			{
				return false;
			}

			var hurt = unit.GetComponent<HurtBaseCmp>();
			if (!hurt)
			{
				return false;
			}

			var isCritical = false;
			// Multiplier is in percent. Without a CritCmp nothing is critical, so this 100 never
			// scales damage.
			var multi = 100;

			var isFire = false;
			var isPoison = false;
			var isIce = false;

			if (_hasCrit)
			{
				isCritical = _crit.IsCritical(true);
				multi = _crit.GetCritMultiplier();

				isFire = _crit.IsFire(true);
				isPoison = _crit.IsPoison(true);
				isIce = _crit.IsIce(true);
			}

			var attr = DamageKind.None;
			attr |= isCritical ? DamageKind.Critical : 0;
			attr |= isFire ? DamageKind.Fire : 0;
			attr |= isPoison ? DamageKind.Poison : 0;
			attr |= isIce ? DamageKind.Ice : 0;


			var dmg = _damage.GetDamage(isCritical, multi);
			var baseDmg = _damage.GetBaseDamage();
			// The second value is the critical bonus: base 10 with multiplier 150 gives dmg 15 and
			// bonus 5, while a normal hit gives bonus 0.
			var info = new DamageInfo(baseDmg, dmg - baseDmg, false, attr, true);

			{
				// ダメージ与えた！
				var attack = weaponController.Owner.GetSceneComponent<AttackCmp>();
				if (attack)
				{
					attack.OnAttackLanded(unit.Data, info);
				}
			}

			hurt.TakeDamage(weaponController.Owner, info);

			if (isFire)
			{
				//火傷状態にする
				Rebellion.Abilities.ItemCustomAbility.ApplyFire(unit.Data, _entity, null, false);
			}

			if (isPoison)
			{
				Rebellion.Abilities.ItemCustomAbility.ApplyPoison(unit.Data, _entity, null);
			}

			// ApplyIce runs on every hit, and its last argument tells whether ice was rolled.
			if (isIce)
			{
				Rebellion.Abilities.ItemCustomAbility.ApplyIce(unit.Data, _entity, null, true);
			}
			else
			{
				Rebellion.Abilities.ItemCustomAbility.ApplyIce(unit.Data, _entity, null, false);
			}

			// ダメージ与えた！
			var modifier = weaponController.Owner.GetSceneComponent<UnitModifierCmp>();
			if (modifier)
			{
				var args = Utils.ObjectPool<Rebellion.Abilities.DamageEventArgs>.Get().Initialize(unit.Data, info);
				modifier.ForEach(_ => _.RaiseEvent(Rebellion.Abilities.ModifierTokens.TokenKilo, args));
				// The pooled args are released right after the modifiers run, so handlers must not
				// keep them.
				Utils.ObjectPool<Rebellion.Abilities.DamageEventArgs>.Release(args);
			}

			return true;
		}
	}
}
