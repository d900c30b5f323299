/*
 * Gun weapon part that holds the GunItem profile, forwards ammo use to it and fires through the
 * FireCmp on the same object. Awake takes the profile from the WeaponController, and Init replaces
 * it with the weapon data passed in, copying its drift angle and the continuous ammo interval.
 */
using Promises;
using UnityEngine;

namespace Rebellion.Item
{
	/// <summary>
	/// 撃てるよ
	/// </summary>
	[RequireComponent(typeof(WeaponController))]
	public class GunCmp : WeaponComponent, IWeaponAttack, IChargeable
	{
		[SerializeField, InspectorLabel(nameof(GunItem.DriftAngle))] private float _driftAngle;
		public float DriftAngle
		{
			get
			{
				return _driftAngle;
			}

			// Writes both the field and the profile so the two stay equal.
			set
			{
				_driftAngle = value;
				_gun.DriftAngle = _driftAngle;
			}
		}

		protected FireCmp fireCmp;

		private GunItem _gun;

		public GunItem GunProfile => _gun;

		protected override void Awake()
		{
			base.Awake();
			fireCmp = GetComponent<FireCmp>();

			_gun = weaponController.Data as GunItem;

			var ammoMeter = GetComponent<AmmoMeterCmp>();
			if (ammoMeter)
			{
				ammoMeter.ConsumeAmmoEvent += OnConsumeAmmo;
			}
		}

		public virtual void Init(WeaponItem weaponData, Unit2 entity)
		{
			_gun = weaponData as GunItem;
			_driftAngle = _gun.DriftAngle;

			var ammoMeter = GetComponent<ContinuousAmmoMeterCmp>();
			if (ammoMeter)
			{
				ammoMeter.ConsumeInterval = _gun.GunData.ConsumeAmmoInterval;
			}
		}

		public virtual void OnAttack()
		{
			fireCmp.Fire();
		}

		/// <summary>
		/// Subscribed in Awake, so ammo goes to whichever profile _gun holds at that moment,
		/// including one set later by Init.
		/// </summary>
		void OnConsumeAmmo(int count)
		{
			_gun.ConsumeAmmo(count);
		}
	}
}
