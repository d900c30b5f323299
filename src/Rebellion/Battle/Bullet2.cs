/*
 * Straight bullet that flies from Origin to Destination in a time derived from distance and a
 * fixed speed, and applies its damage on arrival.
 */
using UnityEngine;

namespace Rebellion.Battle
{
	public class Bullet2 : Projectile
	{
		private Fixed flightTime = Fixed.ZeroValue;
		private Fixed speed = Fixed.ZeroValue;
		public override void Update()
		{
			base.Update();
		}

		public override void Launch(Building attacker, Building target, Vector32 from, Vector32 to)
		{
			base.Launch(attacker, target, from, to);
			Fixed a = Vector32.Distance(from, to);
			// Projectile.Launch has already called Configure, so speed is 10 here; e.g. a distance
			// of 25 gives a flight time of 2.5.
			flightTime = Fixed.Quotient(a, speed);
		}

		public override void OnStart()
		{
			DefaultPose = Origin;
			// OnArrive is the callback handed to the flight, and it leads to Impact.
			this.FireProjectile(Origin, Destination, flightTime, OnArrive);
		}

		public override void LoadPrefab(string unitName)
		{
			Notify("Prefabs/Bullet", this);
			this.Name = unitName;
		}

		public override void Configure()
		{
			speed = Fixed.FromInteger(10L);
		}

		private void OnArrive()
		{
			Impact();
		}
	}
}
