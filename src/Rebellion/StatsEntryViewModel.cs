/*
 * One row of a stats list: a name and an already formatted value text, set once in the constructor
 * since the setters are private, plus a kind tag.
 */
using System.Runtime.CompilerServices;
using UnityWeld.Binding;

namespace Rebellion
{
	[Binding]
	public class StatsEntryViewModel
	{
		public enum EntryKind
		{
			Integer,
			DateTime,
			Percent
		}

		private string entryName;

		private string entryValue;

		private EntryKind entryKind;

		[Binding]
		public string Name
		{
			get
			{
				return entryName;
			}
			private set
			{
				entryName = value;
			}
		}

		[Binding]
		public string Value
		{
			get
			{
				return entryValue;
			}
			private set
			{
				entryValue = value;
			}
		}

		/// <summary>
		/// Not bound; the panels here never pass a kind, so it stays Integer even for time values.
		/// </summary>
		public EntryKind Kind
		{
			get
			{
				return entryKind;
			}
			private set
			{
				entryKind = value;
			}
		}

		public StatsEntryViewModel(string name, string value, EntryKind kind = EntryKind.Integer)
		{
			Name = name;
			Value = value;
			Kind = kind;
		}
	}
}
