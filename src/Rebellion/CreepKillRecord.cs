/*
 * A stored row holding one running count per player and creep index; GameStatistics raises Value
 * and sets IsDirty, and its save pass writes each dirty row.
 */
using System.Runtime.CompilerServices;
using SQLite4Unity3d;

namespace Rebellion
{
	internal sealed class CreepKillRecord
	{
		private int playerId;

		private int creepIndex;

		private long value;

		private bool isDirty;

		[Index("player_kill_creep_index", 1)]
		public int PlayerId
		{
			get
			{
				return playerId;
			}
			set
			{
				playerId = value;
			}
		}

		[Index("player_kill_creep_index", 2)]
		public int CreepIndex
		{
			get
			{
				return creepIndex;
			}
			set
			{
				creepIndex = value;
			}
		}

		public long Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		/// <summary>
		/// Ignore keeps the flag out of the table, so rows read back start unmarked.
		/// </summary>
		[Ignore]
		public bool IsDirty
		{
			get
			{
				return isDirty;
			}
			set
			{
				isDirty = value;
			}
		}
	}
}
