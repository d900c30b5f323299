/*
 * Serializable weapon configuration records. WeaponData extends ItemData with firing, damage, crit
 * and targeting fields. SwordData adds nothing, and GunData adds recoil, shake, ammo and motion
 * tuning. ChangeWeapon reads WeaponType to choose between a gun and a sword item.
 */
using System;

namespace Rebellion
{
	[Serializable]
	public abstract class WeaponData : ItemData
	{
		public int WeaponType;
		public int AttachedHand;
		public int Category;
		public int TriggerType;
		public int UnlockAmount;
		public string AttackAnimation;
		public bool FollowRotation;
		public float InitRotation;
		/// <summary>
		/// Damage is an int array rather than a single value.
		/// </summary>
		public int[] Damage;
		public float AttackInterval;

		public int ContinuousFireCount;
		public float ContinuousFireInterval;
		public int ContinuousFireChance;
		public int BulletId;
		public int CritChance;
		public float DriftAngle;

		/// <summary>
		/// SearchRadius, ShowWidth and ShowLen start at these defaults when nothing assigns them.
		/// </summary>
		public float SearchRadius = 10f;
		public float ShowWidth = 0.2f;
		public float ShowLen = 5f;
	}

	[Serializable]
	public class SwordData : WeaponData
	{
	}

	[Serializable]
	public class GunData : WeaponData
	{
		public float ShakeAngle;
		public float RecoilGun;

		public float GunRecoil;

		public int[] Ammo;
		public float OreToAmmo;

		public float Offset;
		public float Damping;
		public float Frequency;
		public float Duration;
		public float ConsumeAmmoInterval;
	}
}
