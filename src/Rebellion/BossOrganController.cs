using UnityEngine;

namespace Rebellion
{
	[RequireComponent(typeof(BossHurtCmp))]
	public abstract class BossOrganController : AbstractBossOrganController
	{
		protected BossHurtCmp HurtCmp;

		// Define how this component should be hurted
		public abstract Health2 Stats { get; }
		// Let component response after taking damage.
		public abstract void OnTakeDamage(Unit2 attacker, DamageInfo damage);

		/// <summary>
		/// base.Awake runs first so that abilities and components are in place before the damage
		/// callback is hooked.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			HurtCmp = GetComponent<BossHurtCmp>();
			HurtCmp.AfterDamage += OnTakeDamage;
		}
	}
}
