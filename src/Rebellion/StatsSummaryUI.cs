/*
 * Fills the summary panel on Start with six stats from GameStatistics, then adds a clearance-rate
 * entry. DateTime-kind stats are read as seconds and shown through TimeSpan, the others as plain
 * integers. The rate compares TotalClearanceTimes with TotalPlayedTimes.
 */
using System;
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class StatsSummaryUI : StatsBaseUI
	{
		private void Start()
		{
			GameStatistics gameStatistics = ModuleLocator.Get<GameStatistics>();
			// The three arrays are parallel, and entryKinds picks the format for each stat.
			StatType2[] statTypes = new StatType2[6]
			{
				StatType2.TotalGameTime,
				StatType2.CreepKilled,
				StatType2.HeroDeathTimes,
				StatType2.ShortestNormalClearanceTime,
				StatType2.ShortestHardClearanceTime,
				StatType2.TotalPlayedTimes
			};
			string[] nameKeys = new string[6] { "stats_total_game_time", "stats_killed_creep", "stats_hero_death_times", "stats_shortest_normal_clearance_time", "stats_shortest_hard_clearance_time", "stats_total_played_times" };
			StatsEntryViewModel.EntryKind[] entryKinds = new StatsEntryViewModel.EntryKind[6]
			{
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.Integer,
				StatsEntryViewModel.EntryKind.Integer,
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
					// 3725 seconds shows as "01:02:05" and 90061 as "1.01:01:01"; a stat never
					// recorded shows "00:00:00".
					valueText = TimeSpan.FromSeconds(value).ToString();
				}
				else
				{
					valueText = value.ToString();
				}
				// No kind is passed, so the entry keeps Integer whatever entryKinds said.
				StatsEntryViewModel entry = new StatsEntryViewModel(LocalizationManager.Translate(nameKeys[i]), valueText);
				EntryItems.Add(entry);
			}
			string clearanceText = null;
			long playedTimes = gameStatistics.GetStat(StatType2.TotalPlayedTimes);
			// With no plays the double division would give NaN or infinity, so fixed text is shown
			// instead.
			if (playedTimes == 0)
			{
				clearanceText = "0 (0.0%)";
			}
			else
			{
				long clearanceTimes = gameStatistics.GetStat(StatType2.TotalClearanceTimes);
				// 3 clears in 8 plays gives "3 (37.5%)"; 1 in 3 rounds to "1 (33.3%)".
				clearanceText = $"{clearanceTimes} ({(double)clearanceTimes / (double)playedTimes * 100.0:0.0}%)";
			}
			StatsEntryViewModel clearanceEntry = new StatsEntryViewModel(LocalizationManager.Translate("stats_clearance_rate"), clearanceText);
			EntryItems.Add(clearanceEntry);
		}
	}
}
