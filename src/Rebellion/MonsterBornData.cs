/*
 * Serializable per-chapter spawn record: a string id with min and max counts.
 */
using System;

namespace Rebellion
{
	[Serializable]
	public class MonsterBornData
	{
		public string chapter;
		public string id;
		public int max;
		public int min;
	}
}
