/*
 * Exposes an armor fraction and a text label to UnityWeld bindings; each setter raises a property
 * change only when the value actually differs, so bound views refresh just on real updates.
 */
using UnityWeld.Binding;
using UnityEngine;

namespace Rebellion
{
	[Binding]
	public sealed class ArmorUI : NotifyPropertyBehavior
	{
		public ArmorUI()
		{
		}

		[Binding]
		public float ArmorPercent
		{
			get
			{
				return this.mArmorPercent;
			}
			set
			{
				if (this.mArmorPercent == value)
				{
					return;
				}
				this.mArmorPercent = value;
				base.RaisePropertyChanged("ArmorPercent");
			}
		}

		[Binding]
		public string Text
		{
			get
			{
				return this.mText;
			}
			set
			{
				if (this.mText == value)
				{
					return;
				}
				this.mText = value;
				base.RaisePropertyChanged("Text");
			}
		}

		private float mArmorPercent;

		private string mText;
	}
}
