/*
 * A stored row holding one running count per player and weapon index; GameStatistics raises Value
 * and sets IsDirty, and its save pass writes each dirty row.
 */
using System.Runtime.CompilerServices;
using SQLite4Unity3d;

namespace Rebellion
{
	internal sealed class WeaponStatRecord
	{
		private int playerId;

		private int weaponIndex;

		private long value;

		private bool isDirty;

		/// <summary>
		/// PlayerId and WeaponIndex form one composite index, in that column order.
		/// </summary>
		[Index("player_weapon_stats_index", 1)]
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

		[Index("player_weapon_stats_index", 2)]
		public int WeaponIndex
		{
			get
			{
				return weaponIndex;
			}
			set
			{
				weaponIndex = value;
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
