/*
 * Fills the battle panel on Start with eight kill and death counts from GameStatistics, each shown
 * as a translated label and a plain integer, with 0 for a stat never recorded.
 */
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class StatsBattleUI : StatsBaseUI
	{
		private void Start()
		{
			GameStatistics gameStatistics = ModuleLocator.Get<GameStatistics>();
			StatType2[] statTypes = new StatType2[8]
			{
				StatType2.CreepKilled,
				StatType2.NormalCreepKilled,
				StatType2.HardCreepKilled,
				StatType2.BossKilled,
				StatType2.HeroDeathTimes,
				StatType2.KilledByNormalCreep,
				StatType2.KilledByHardCreep,
				StatType2.KilledByBoss
			};
			// Matched to statTypes by index, so both arrays must keep the same order and length.
			string[] labelKeys = new string[8] { "stats_killed_creep", "stats_normal_creep_killed", "stats_hard_creep_killed", "stats_boss_killed", "stats_hero_death_times", "stats_killed_by_normal_creep", "stats_killed_by_hard_creep", "stats_killed_by_boss" };
			for (int i = 0; i < statTypes.Length; i++)
			{
				long statValue = gameStatistics.GetStat(statTypes[i]);
				StatsEntryViewModel item = new StatsEntryViewModel(LocalizationManager.Translate(labelKeys[i]), statValue.ToString());
				EntryItems.Add(item);
			}
		}
	}
}
