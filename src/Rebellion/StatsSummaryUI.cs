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
			// The three arrays are parallel, and array3 picks the format for each stat.
			StatType2[] array = new StatType2[6]
			{
				StatType2.TotalGameTime,
				StatType2.CreepKilled,
				StatType2.HeroDeathTimes,
				StatType2.ShortestNormalClearanceTime,
				StatType2.ShortestHardClearanceTime,
				StatType2.TotalPlayedTimes
			};
			string[] array2 = new string[6] { "stats_total_game_time", "stats_killed_creep", "stats_hero_death_times", "stats_shortest_normal_clearance_time", "stats_shortest_hard_clearance_time", "stats_total_played_times" };
			StatsEntryViewModel.EntryKind[] array3 = new StatsEntryViewModel.EntryKind[6]
			{
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.Integer,
				StatsEntryViewModel.EntryKind.Integer,
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.Integer
			};
			for (int i = 0; i < array.Length; i++)
			{
				long num = gameStatistics.GetStat(array[i]);
				string text = null;
				// Time stats hold seconds and are shown as a TimeSpan. For example, 3725 gives
				// 01:02:05, and 86400 gives 1.00:00:00.
				if (array3[i] == StatsEntryViewModel.EntryKind.DateTime)
				{
					text = TimeSpan.FromSeconds(num).ToString();
				}
				else
				{
					text = num.ToString();
				}
				StatsEntryViewModel item = new StatsEntryViewModel(LocalizationManager.Translate(array2[i]), text);
				EntryItems.Add(item);
			}
			// Clearance rate is clears over plays to one decimal, so 3 of 8 gives "3 (37.5%)".
			// Zero plays is handled apart so NaN or Infinity is never shown.
			string text2 = null;
			long num2 = gameStatistics.GetStat(StatType2.TotalPlayedTimes);
			if (num2 == 0)
			{
				text2 = "0 (0.0%)";
			}
			else
			{
				long num3 = gameStatistics.GetStat(StatType2.TotalClearanceTimes);
				text2 = $"{num3} ({(double)num3 / (double)num2 * 100.0:0.0}%)";
			}
			StatsEntryViewModel item2 = new StatsEntryViewModel(LocalizationManager.Translate("stats_clearance_rate"), text2);
			EntryItems.Add(item2);
		}
	}
}
