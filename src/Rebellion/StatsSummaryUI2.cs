using System;
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class StatsSummaryUI2 : StatsBaseUI
	{
		/// <summary>
		/// Same rows as StatsSummaryUI without kills and deaths, followed by the clearance-rate
		/// row.
		/// </summary>
		private void Start()
		{
			GameStatistics gameStatistics = ModuleLocator.Get<GameStatistics>();
			StatType2[] array = new StatType2[4]
			{
				StatType2.TotalGameTime,
				StatType2.ShortestNormalClearanceTime,
				StatType2.ShortestHardClearanceTime,
				StatType2.TotalPlayedTimes
			};
			string[] array2 = new string[4] { "stats_total_game_time", "stats_shortest_normal_clearance_time", "stats_shortest_hard_clearance_time", "stats_total_played_times" };
			// Parallel to the arrays above; DateTime entries are seconds shown as a TimeSpan, so
			// 3725 shows 01:02:05.
			StatsEntryViewModel.EntryKind[] array3 = new StatsEntryViewModel.EntryKind[4]
			{
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.DateTime,
				StatsEntryViewModel.EntryKind.Integer
			};
			for (int i = 0; i < array.Length; i++)
			{
				long num = gameStatistics.GetStat(array[i]);
				string text = null;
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
			// Clears over plays to one decimal; 1 of 4 gives "1 (25.0%)". Zero plays skips the
			// division, which would otherwise show NaN.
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
