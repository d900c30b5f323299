/*
 * Two SQLite4Unity3d row types holding a per-player number with a timestamp, each indexed on
 * player id first and the count or value second.
 */
using UnityEngine;
using SQLite4Unity3d;


namespace Rebellion
{
	internal sealed class CreepKillRecord2
	{
		[Index("creep_kill_player_index", 1)]
		public int PlayerId { get; set; }
		[Index("creep_kill_player_index", 2)]
		public int KillCount { get; set; }
		public long Timestamp { get; set; }
		/// <summary>
		/// Ignore keeps this flag out of the database table.
		/// </summary>
		[Ignore]
		public bool IsLocal { get; set; }
	}
	internal sealed class PlayerStats
	{
		[Index("player_stats_index", 1)]
		public int PlayerId { get; set; }
		[Index("player_stats_index", 2)]
		public int Value { get; set; }
		public long Timestamp { get; set; }
		[Ignore]
		public bool IsLocal { get; set; }
	}
}
