/*
 * Fills the map panel on Start with ten counts from GameStatistics: rooms entered, portals used,
 * and entries into each of four normal and four hard chapters, each shown as a plain integer.
 */
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class StatsMapUI : StatsBaseUI
	{
		private void Start()
		{
			GameStatistics gameStatistics = ModuleLocator.Get<GameStatistics>();
			StatType2[] statTypes = new StatType2[10]
			{
				StatType2.EnteredRoom,
				StatType2.UsedPortal,
				StatType2.EnterNormalChapter1,
				StatType2.EnterNormalChapter2,
				StatType2.EnterNormalChapter3,
				StatType2.EnterNormalChapter4,
				StatType2.EnterHardChapter1,
				StatType2.EnterHardChapter2,
				StatType2.EnterHardChapter3,
				StatType2.EnterHardChapter4
			};
			// Matched to statTypes by index; each key is passed to Translate exactly as written
			// here.
			string[] labelKeys = new string[10] { "stats_entered_room", "stats_used_portal", "stats_enter_normal_chapter1", "stats_enter_normal_chapter2", "stats_enter_normal_chapter3", "stats_enter_normal_chapter4", "stats_enter_hard_chapter1", "stats_enter_hard_chapter2", "stats_enter_hard_chapte3", "stats_enter_hard_chapter4" };
			for (int i = 0; i < statTypes.Length; i++)
			{
				long statValue = gameStatistics.GetStat(statTypes[i]);
				StatsEntryViewModel item = new StatsEntryViewModel(LocalizationManager.Translate(labelKeys[i]), statValue.ToString());
				EntryItems.Add(item);
			}
		}
	}
}
