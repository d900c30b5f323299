/*
 * A donation click plays sound 9008 and shows a simple popup with a fixed, untranslated message
 * and a localized OK button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class DonationUI : WindowBase
	{
		public void OnDonationClicked()
		{
			Singleton<SoundManager>.Instance.PlaySound(9008,false);
			Popup.Create("广告接口已关闭", transform.parent, Popup.Type.Simple).AddAction(LocalizationManager.Translate("button_ok"), null);
		}
	}
}
