/*
 * Serializable item configuration records. ItemDataBase holds the shared identity, display,
 * rarity, quality, sound and unlock fields. Subclasses add an ability list, an ornament type or a
 * single value such as coins, life or ammo, and two of them add nothing.
 */
using System;
using UnityEngine;

namespace Rebellion
{
	[Serializable]
	public abstract class ItemDataBase
	{
		public int Id;
		public string Name;
		public int Type;
		public string Texture;
		public string Animator;
		public string Spine;
		public string Prefab;
		public int Rarity;
		public int Quality;
		public int PickupSoundId;
		public int UnlockType;
		public int HeroOpen;
		/// <summary>
		/// Scale starts at 1 rather than 0 when nothing assigns it.
		/// </summary>
		public float Scale = 1f;
	}

	[Serializable]
	public class ItemData : ItemDataBase
	{
		public string AbilityFile;
		public string[] Abilities;
	}

	[Serializable]
	public class CoinBagItemData : ItemDataBase
	{
		/// <summary>
		/// This lower-case coinCount is a separate field from Coin in CoinData.
		/// </summary>
		public int coinCount;
	}

	[Serializable]
	public class LifeFlaskData : ItemDataBase
	{
		public int Life;
	}

	[Serializable]
	public class AmmoData : ItemDataBase
	{
		public int Ammo;

	}

	[Serializable]
	public class OrnamentData : ItemData
	{
		public int OrnamentType;
	}

	[Serializable]
	public class RandomItemAbilityData : ItemDataBase
	{
	}

	[Serializable]
	public class CoinData : ItemDataBase
	{
		public int Coin;
	}

	[Serializable]
	public class SoulPieceData : ItemDataBase
	{
	}
}
