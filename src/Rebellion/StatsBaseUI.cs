/*
 * Base for the stats panels: subclasses fill EntryItems, and the bound Entries property returns
 * that same list.
 */
using UnityWeld.Binding;

namespace Rebellion
{
	public abstract class StatsBaseUI : NotifyPropertyBehavior
	{
		[Binding]
		public ObservableList<StatsEntryViewModel> Entries
		{
			get
			{
				return EntryItems;
			}
		}

		protected ObservableList<StatsEntryViewModel> EntryItems = new ObservableList<StatsEntryViewModel>();
	}
}
