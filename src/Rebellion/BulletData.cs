/*
 * Serializable bullet configuration record holding only data: speed, motion tuning, lifetime and
 * range, piercing and knockback settings, a material and a laser damage interval.
 */
using System;

namespace Rebellion
{
	[Serializable]
	public class BulletData
	{
		public int Id;
		public string Name;
		public string Prefab;
		public float Speed;

		public float Offset;
		public float Damping;
		public float Frequency;
		public float Duration;

		public float Life;
		public float Range;
		public int PierceType;
		public float KnockbackDistance;
		public int KnockbackChance;
		public int IsMelee;
		public string Material;
		public bool LifeEndExplode;

		public float LaserDamageInterval;
	}
}
