/*
 * Fills a shorter summary panel on Start: total game time, the two shortest clearance times and
 * total plays, followed by the same clearance-rate entry as StatsSummaryUI.
 */
using System;
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class StatsSummaryUI2 : StatsBaseUI
	{
		private void Start()
		{
			GameStatistics gameStatistics = ModuleLocator.Get<GameStatistics>();
			StatType2[] statTypes = new StatType2[4]
			{
				StatType2.TotalGameTime,
				StatType2.ShortestNormalClearanceTime,
				StatType2.ShortestHardClearanceTime,
				StatType2.TotalPlayedTimes
			};
			string[] nameKeys = new string[4] { "stats_total_game_time", "stats_shortest_normal_clearance_time", "stats_shortest_hard_clearance_time", "stats_total_played_times" };
			// Parallel to statTypes and nameKeys by index; DateTime entries are read as seconds
			// and shown through TimeSpan.
			StatsEntryViewModel.EntryKind[] entryKinds = new StatsEntryViewModel.EntryKind[4]
			{
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.Integer
			};
			for (int i = 0; i < statTypes.Length; i++)
			{
				long value = gameStatistics.GetStat(statTypes[i]);
				string valueText = null;
				if (entryKinds[i] == StatsEntryViewModel.EntryKind.DateTime)
				{
					// For example 59 seconds shows as "00:00:59", and 0, a time never recorded, as
					// "00:00:00".
					valueText = TimeSpan.FromSeconds(value).ToString();
				}
				else
				{
					valueText = value.ToString();
				}
				StatsEntryViewModel entry = new StatsEntryViewModel(LocalizationManager.Translate(nameKeys[i]), valueText);
				EntryItems.Add(entry);
			}
			string clearanceText = null;
			long playedTimes = gameStatistics.GetStat(StatType2.TotalPlayedTimes);
			// Zero plays takes the fixed text, so the rate never divides by zero.
			if (playedTimes == 0)
			{
				clearanceText = "0 (0.0%)";
			}
			else
			{
				long clearanceTimes = gameStatistics.GetStat(StatType2.TotalClearanceTimes);
				// 2 clears in 5 plays gives "2 (40.0%)".
				clearanceText = $"{clearanceTimes} ({(double)clearanceTimes / (double)playedTimes * 100.0:0.0}%)";
			}
			StatsEntryViewModel clearanceEntry = new StatsEntryViewModel(LocalizationManager.Translate("stats_clearance_rate"), clearanceText);
			EntryItems.Add(clearanceEntry);
		}
	}
}
