/*
 * Serializable record holding an attack interval, a repeat count and an interval for a heavy hit.
 */
using System;

namespace Rebellion
{
	[Serializable]
	public class HeavyHitData
	{
		public float AttackInterval;
		public int Times;
		public float Interval;
	}
}
