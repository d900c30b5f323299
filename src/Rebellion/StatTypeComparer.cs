/*
 * Compares StatType2 keys by equality and hashes each by its integer value, for the stat
 * dictionary in GameStatistics.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Rebellion
{
	public class StatTypeComparer : IEqualityComparer<StatType2>
	{
		public bool Equals(StatType2 x, StatType2 y)
		{
			return x == y;
		}

		public int GetHashCode(StatType2 obj)
		{
			return (int)obj;
		}
	}
}
