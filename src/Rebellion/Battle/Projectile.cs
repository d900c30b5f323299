/*
 * Base for projectiles. Launch records the shooter, target and endpoints, takes the attacker's
 * armor as its damage, and adds itself to the target's frozen-unit list. Impact removes it from
 * that list and applies the damage unless it is frozen, then marks it dead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.Battle
{
	public class Projectile : Unit2
	{
		private Building shooter;
		protected Building Target;
		protected Vector32 Origin;
		protected Vector32 Destination;
		public virtual void Update()
		{
			RemoveFromRegistry();
		}

		public virtual void Launch(Building attacker, Building target, Vector32 from, Vector32 to)
		{
			Kind = UnitKind.Bullet;
			// Configure runs first, so a subclass can set values such as speed that its own Launch
			// override then uses.
			Configure();
			shooter = attacker;
			Target = target;
			Origin = from;
			Destination = to;
			Damage = attacker.GetArmor();
			target.AddFrozenUnit(this);
		}

		public virtual void OnStart()
		{
		}

		public virtual void Impact()
		{
			if (!IsFrozen)
			{
				Unregister2();
				Target.TakeDamage(Damage, false);
			}
			IsDead = true;
		}

		protected void Unregister2()
		{
			Target.FrozenUnits.Remove(this);
		}

		public virtual void Configure()
		{
		}

		public virtual void LoadPrefab(string unitName)
		{
		}

		protected Fixed Damage = Fixed.ZeroValue;
	}
}
