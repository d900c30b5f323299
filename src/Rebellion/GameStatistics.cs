/*
 * Holds the player's running statistics in memory as four kinds of database rows, each kept in a
 * dictionary for lookup by key and in a list of the same objects for the save pass. Get methods
 * return 0 for an absent key, while the change methods update or create a row and mark it: IsLocal
 * on PlayerStats and CreepKillRecord2 rows, IsDirty on the others. SaveAsync writes the marked
 * rows to the local database on a new thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace Rebellion
{
	public sealed class GameStatistics : GameModule
	{
		/// <summary>
		/// Keyed by stat type through StatTypeComparer; each PlayerStats keeps the stat type as an
		/// int in Value and its count in Timestamp.
		/// </summary>
		private Dictionary<StatType2, PlayerStats> statsByType = new Dictionary<StatType2, PlayerStats>(new StatTypeComparer());

		private List<PlayerStats> statsList = new List<PlayerStats>();

		/// <summary>
		/// Keyed by each row's KillCount, with the count held in Timestamp.
		/// </summary>
		private Dictionary<int, CreepKillRecord2> keyedStats = new Dictionary<int, CreepKillRecord2>();

		private List<CreepKillRecord2> keyedStatsList = new List<CreepKillRecord2>();

		/// <summary>
		/// Keyed only by CreepIndex, so the constructor keeps one row per creep index whatever
		/// PlayerId the stored rows carry.
		/// </summary>
		private Dictionary<int, CreepKillRecord> creepKills = new Dictionary<int, CreepKillRecord>();

		private List<CreepKillRecord> creepKillsList = new List<CreepKillRecord>();

		private Dictionary<int, WeaponStatRecord> weaponStats = new Dictionary<int, WeaponStatRecord>();

		private List<WeaponStatRecord> weaponStatsList = new List<WeaponStatRecord>();

		private object syncRoot = new object();

		/// <summary>
		/// Creates the tables, then loads the rows. SaveWorker adds a row on each save, so the rows
		/// are read newest first and the first one read per key is kept.
		/// </summary>
		public GameStatistics()
		{
			LocalDatabase localDatabase = ModuleLocator.Get<LocalDatabase>();
			localDatabase.CreateTable<PlayerStats>();
			localDatabase.CreateTable<CreepKillRecord2>();
			localDatabase.CreateTable<CreepKillRecord>();
			localDatabase.CreateTable<WeaponStatRecord>();
			foreach (PlayerStats statsRow in localDatabase.GetTable<PlayerStats>().Reverse())
			{
				// The stat type is stored as an int in Value, as IncrementStat writes it, and is
				// cast back here.
				StatType2 key = (StatType2)statsRow.Value;
				if (!statsByType.ContainsKey(key))
				{
					statsByType.Add(key, statsRow);
					statsList.Add(statsRow);
				}
			}
			foreach (CreepKillRecord2 keyedRow in localDatabase.GetTable<CreepKillRecord2>().Reverse())
			{
				if (!keyedStats.ContainsKey(keyedRow.KillCount))
				{
					keyedStats.Add(keyedRow.KillCount, keyedRow);
					keyedStatsList.Add(keyedRow);
				}
			}
			foreach (CreepKillRecord creepKillRow in localDatabase.GetTable<CreepKillRecord>().Reverse())
			{
				if (!creepKills.ContainsKey(creepKillRow.CreepIndex))
				{
					creepKills.Add(creepKillRow.CreepIndex, creepKillRow);
					creepKillsList.Add(creepKillRow);
				}
			}
			foreach (WeaponStatRecord weaponStatRow in localDatabase.GetTable<WeaponStatRecord>().Reverse())
			{
				if (!weaponStats.ContainsKey(weaponStatRow.WeaponIndex))
				{
					weaponStats.Add(weaponStatRow.WeaponIndex, weaponStatRow);
					weaponStatsList.Add(weaponStatRow);
				}
			}
		}

		/// <summary>
		/// Reads the count from Timestamp; a stat with no row and a stat at zero both give 0.
		/// </summary>
		public long GetStat(StatType2 statType)
		{
			if (statsByType.TryGetValue(statType, out var value))
			{
				return value.Timestamp;
			}
			return 0L;
		}

		/// <summary>
		/// Only an existing row is zeroed and marked for saving; an absent stat gets no row, which
		/// GetStat reads as 0 anyway.
		/// </summary>
		public void ResetStat(StatType2 statType)
		{
			if (statsByType.TryGetValue(statType, out var value))
			{
				value.Timestamp = 0L;
				value.IsLocal = true;
			}
		}

		/// <summary>
		/// Adds amount to the count, or creates the row with amount as its first value, so two
		/// default calls give 1, then 2.
		/// </summary>
		public void IncrementStat(StatType2 statType, long amount = 1L)
		{
			if (statsByType.TryGetValue(statType, out var value))
			{
				value.Timestamp += amount;
				value.IsLocal = true;
				return;
			}
			value = new PlayerStats
			{
				PlayerId = PlayerProfile.Instance.Id,
				Value = (int)statType,
				Timestamp = amount,
				IsLocal = true
			};
			statsByType.Add(statType, value);
			statsList.Add(value);
		}

		/// <summary>
		/// Keeps the smaller value: stored 300 with amount 250 becomes 250 and is marked, with 400
		/// it stays 300 unmarked; a first call stores amount as is.
		/// </summary>
		public void SetMinimumStat(StatType2 statType, long amount)
		{
			if (statsByType.TryGetValue(statType, out var value))
			{
				if (value.Timestamp > amount)
				{
					value.Timestamp = amount;
					value.IsLocal = true;
				}
				return;
			}
			value = new PlayerStats
			{
				PlayerId = PlayerProfile.Instance.Id,
				Value = (int)statType,
				Timestamp = amount,
				IsLocal = true
			};
			statsByType.Add(statType, value);
			statsList.Add(value);
		}

		/// <summary>
		/// Keeps the larger value: stored 300 with amount 400 becomes 400, with 250 it stays 300
		/// unmarked; a first call stores amount.
		/// </summary>
		public void SetMaximumStat(StatType2 statType, long amount)
		{
			if (statsByType.TryGetValue(statType, out var value))
			{
				if (value.Timestamp < amount)
				{
					value.Timestamp = amount;
					value.IsLocal = true;
				}
				return;
			}
			value = new PlayerStats
			{
				PlayerId = PlayerProfile.Instance.Id,
				Value = (int)statType,
				Timestamp = amount,
				IsLocal = true
			};
			statsByType.Add(statType, value);
			statsList.Add(value);
		}

		/// <summary>
		/// Same scheme as IncrementStat on the keyed rows, with the key written to KillCount and
		/// the count to Timestamp.
		/// </summary>
		public void IncrementKeyedStat(int key, long amount = 1L)
		{
			if (keyedStats.TryGetValue(key, out var value))
			{
				value.Timestamp += amount;
				value.IsLocal = true;
				return;
			}
			value = new CreepKillRecord2
			{
				PlayerId = PlayerProfile.Instance.Id,
				KillCount = key,
				Timestamp = amount,
				IsLocal = true
			};
			keyedStats.Add(key, value);
			keyedStatsList.Add(value);
		}

		/// <summary>
		/// Adds to the creep's count in Value, creating the row on first use, and marks it with
		/// IsDirty for the save pass.
		/// </summary>
		public void IncrementCreepKill(int key, long amount = 1L)
		{
			if (creepKills.TryGetValue(key, out var value))
			{
				value.Value += amount;
				value.IsDirty = true;
				return;
			}
			value = new CreepKillRecord
			{
				PlayerId = PlayerProfile.Instance.Id,
				CreepIndex = key,
				Value = amount,
				IsDirty = true
			};
			creepKills.Add(key, value);
			creepKillsList.Add(value);
		}

		/// <summary>
		/// Returns the keyed row's Timestamp, or 0 when the key has no row.
		/// </summary>
		public long GetKeyedStat(int key)
		{
			if (keyedStats.TryGetValue(key, out var value))
			{
				return value.Timestamp;
			}
			return 0L;
		}

		/// <summary>
		/// Returns the creep's Value, or 0 when that creep index has no row.
		/// </summary>
		public long GetCreepKill(int key)
		{
			if (creepKills.TryGetValue(key, out var value))
			{
				return value.Value;
			}
			return 0L;
		}

		/// <summary>
		/// Works like IncrementCreepKill on the weapon rows, keyed by weaponIndex.
		/// </summary>
		public void IncrementWeaponStat(int weaponIndex, long amount = 1L)
		{
			if (weaponStats.TryGetValue(weaponIndex, out var value))
			{
				value.Value += amount;
				value.IsDirty = true;
				return;
			}
			value = new WeaponStatRecord
			{
				PlayerId = PlayerProfile.Instance.Id,
				WeaponIndex = weaponIndex,
				Value = amount,
				IsDirty = true
			};
			weaponStats.Add(weaponIndex, value);
			weaponStatsList.Add(value);
		}

		public long GetWeaponStat(int weaponIndex)
		{
			if (weaponStats.TryGetValue(weaponIndex, out var value))
			{
				return value.Value;
			}
			return 0L;
		}

		/// <summary>
		/// Starts a new thread per call and returns at once; the worker reads the same lists and
		/// row objects that the change methods update.
		/// </summary>
		public void SaveAsync()
		{
			new Thread(SaveWorker).Start();
		}

		/// <summary>
		/// Clears each set flag, then writes the row, so a row is written again only after another
		/// change, and a change made while the row is written is kept for the next save.
		/// </summary>
		private void SaveWorker()
		{
			LocalDatabase localDatabase = ModuleLocator.Get<LocalDatabase>();
			for (int i = 0; i < statsList.Count; i++)
			{
				PlayerStats playerStats = statsList[i];
				if (playerStats != null && playerStats.IsLocal)
				{
					playerStats.IsLocal = false;
					localDatabase.Insert(playerStats, true);
				}
			}
			for (int j = 0; j < keyedStatsList.Count; j++)
			{
				CreepKillRecord2 keyedRecord = keyedStatsList[j];
				if (keyedRecord != null && keyedRecord.IsLocal)
				{
					keyedRecord.IsLocal = false;
					localDatabase.Insert(keyedRecord, true);
				}
			}
			for (int k = 0; k < creepKillsList.Count; k++)
			{
				CreepKillRecord creepKillRecord = creepKillsList[k];
				if (creepKillRecord != null && creepKillRecord.IsDirty)
				{
					creepKillRecord.IsDirty = false;
					localDatabase.Insert(creepKillRecord, true);
				}
			}
			for (int l = 0; l < weaponStatsList.Count; l++)
			{
				WeaponStatRecord weaponStatRecord = weaponStatsList[l];
				if (weaponStatRecord != null && weaponStatRecord.IsDirty)
				{
					weaponStatRecord.IsDirty = false;
					localDatabase.Insert(weaponStatRecord, true);
				}
			}
		}
	}
}
