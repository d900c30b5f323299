/*
 * Fills the item panel on Start with seven counts from GameStatistics. The collected-weapon entry
 * is built as a SpecialStatsEntryViewModel whose four extra lines each hold a weapon quality's
 * translated name in a rich-text color tag, a colon and that quality's count.
 */
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class StatsItemUI : StatsBaseUI
	{
		private void Start()
		{
			GameStatistics gameStatistics = ModuleLocator.Get<GameStatistics>();
			StatType2[] statTypes = new StatType2[7]
			{
				StatType2.OpenedTreasureBox,
				StatType2.UnlockedWeapon,
				StatType2.CollecttedWeapon,
				StatType2.MaximumGold,
				StatType2.TotalGold,
				StatType2.MaximumSoul,
				StatType2.TotalSoul
			};
			// Matched to statTypes by index; both arrays must keep the same order and length.
			string[] labelKeys = new string[7] { "stats_opened_treasure_box", "stats_unlocked_weapon", "stats_collectted_weapon", "stats_maximum_gold", "stats_total_gold", "stats_maximum_soul", "stats_total_soul" };
			for (int i = 0; i < statTypes.Length; i++)
			{
				long statValue = gameStatistics.GetStat(statTypes[i]);
				// Chosen by position: index 2 is CollecttedWeapon, so moving that stat in
				// statTypes moves the special layout to another stat.
				if (i == 2)
				{
					SpecialStatsEntryViewModel specialEntry = new SpecialStatsEntryViewModel(LocalizationManager.Translate(labelKeys[i]), statValue.ToString());
					// With 3 white weapons recorded, Entry1 reads the color tag, the translated
					// quality name, the closing tag, then ":3".
					specialEntry.Entry1 = $"<color=white>{LocalizationManager.Translate("quality_white")}</color>:{gameStatistics.GetStat(StatType2.CollecttedWhiteWeapon)}";
					specialEntry.Entry2 = $"<color=#61b027ff>{LocalizationManager.Translate("quality_green")}</color>:{gameStatistics.GetStat(StatType2.CollecttedGreenWeapon)}";
					specialEntry.Entry3 = $"<color=#1494edff>{LocalizationManager.Translate("quality_blue")}</color>:{gameStatistics.GetStat(StatType2.CollecttedBlueWeapon)}";
					specialEntry.Entry4 = $"<color=#ad60e3ff>{LocalizationManager.Translate("quality_purple")}</color>:{gameStatistics.GetStat(StatType2.CollecttedPurpleWeapon)}";
					EntryItems.Add(specialEntry);
				}
				else
				{
					StatsEntryViewModel item = new StatsEntryViewModel(LocalizationManager.Translate(labelKeys[i]), statValue.ToString());
					EntryItems.Add(item);
				}
			}
		}
	}
}
