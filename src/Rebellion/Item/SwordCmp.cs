/*
 * Sword weapon whose attack only fires a FireCmp if one sits on the same object. Init is an empty
 * hook for subclasses, and DamageMultiplier is a plain stored value starting at 0.
 */
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// 剣
	/// </summary>
	[RequireComponent(typeof(WeaponController))]
	[RequireComponent(typeof(SwordCollisionCmp))]
	public class SwordCmp : WeaponComponent, IWeaponAttack, IChargeable
	{
		FireCmp _fireCmp;
		/// <summary>
		/// Cached in Awake, so OnAttack checks a bool instead of the component each time.
		/// </summary>
		bool _hadFireCmp;

		float _damageMultiplier = 0f;
		public float DamageMultiplier
		{
			get
			{
				return _damageMultiplier;
			}

			set
			{
				_damageMultiplier = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			_fireCmp = GetComponent<FireCmp>();
			_hadFireCmp = _fireCmp != null;
		}

		public virtual void Init(WeaponItem weaponData, Unit2 entity)
		{
		}

		public virtual void OnAttack()
		{
			if (_hadFireCmp) _fireCmp.Fire();
		}
	}
}
