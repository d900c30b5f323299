/*
 * Serializable per-chapter record holding four ammo drop chance values.
 */
using System;

namespace Rebellion
{
	[Serializable]
	public class DropAmmoInMapData
	{
		public string Chapter;
		public int Chance_0;
		public int Chance_1;
		public int Chance_2;
		public int Chance_3;
	}
}
