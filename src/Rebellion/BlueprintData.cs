/*
 * Serializable blueprint config records: both extend ItemDataBase with chance and game-count
 * fields, one tied to a creep and the other to stage ids and a cost.
 */
using System;

namespace Rebellion
{
	[Serializable]
	public class WeaponBlueprintData : ItemDataBase
	{
		public int CreepId = 0;
		public int Chance = 0;
		public int KillTimes = 0;
		public int GameTimes = 0;
	}

	[Serializable]
	public class BlueprintInMapData : ItemDataBase
	{
		public int[] StageId;
		public int Chance;
		public int GameTimes = 0;
		public int Cost = 0;
	}
}
