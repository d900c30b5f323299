/*
 * Serializable config entry pairing a chapter range and route with a base ammo amount and a cap
 * for random bonus ammo.
 */
using System;


using UnityEngine;

using Random = UnityEngine.Random;




namespace Rebellion

{
	[Serializable]

	public class AmmoObtainInGameStruct

	{

		public int ChapterUpper;

		public int ChapterLower;

		public RouteType Route;

		public int BaseAmmo;

		public int RandomAmmoMax;

	}

}
