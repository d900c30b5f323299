/*
 * A stats entry with four extra text lines bound beside its name and value; StatsItemUI fills them
 * with per-quality weapon counts. The setters raise no change notice, and StatsItemUI sets all
 * four before adding the entry to its list.
 */
using System.Runtime.CompilerServices;
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public sealed class SpecialStatsEntryViewModel : StatsEntryViewModel
	{
		private string entry1;

		private string entry2;

		private string entry3;

		private string entry4;

		[Binding]
		public string Entry1
		{
			get
			{
				return entry1;
			}
			set
			{
				entry1 = value;
			}
		}

		[Binding]
		public string Entry2
		{
			get
			{
				return entry2;
			}
			set
			{
				entry2 = value;
			}
		}

		[Binding]
		public string Entry3
		{
			get
			{
				return entry3;
			}
			set
			{
				entry3 = value;
			}
		}

		[Binding]
		public string Entry4
		{
			get
			{
				return entry4;
			}
			set
			{
				entry4 = value;
			}
		}

		public SpecialStatsEntryViewModel(string name, string value, EntryKind kind = EntryKind.Integer)
			: base(name, value, kind)
		{
		}
	}
}
