/*
 * A window with four stats panels, each shown or hidden by its own toggle handler; every handler
 * plays sound 9008, logs the new state and sets its panel active to match.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rebellion
{
	public sealed class StatisticUI : WindowBase
	{
		public GameObject SummaryPanelGO;

		public GameObject ItemPanelGO;

		public GameObject BattlePanelGO;

		public GameObject MapPanelGO;

		/// <summary>
		/// isOn is the toggle's new state, so the sound plays both when a panel opens and when it
		/// closes.
		/// </summary>
		public void OnSummaryToggleChanged(bool isOn)
		{
			Singleton<SoundManager>.Instance.PlaySound(9008, false);
			Debug.Log(isOn);
			SummaryPanelGO.SetActive(isOn);
		}

		public void OnItemToggleChanged(bool isOn)
		{
			Singleton<SoundManager>.Instance.PlaySound(9008, false);
			Debug.Log(isOn);
			ItemPanelGO.SetActive(isOn);
		}

		public void OnBattleToggleChanged(bool isOn)
		{
			Singleton<SoundManager>.Instance.PlaySound(9008, false);
			Debug.Log(isOn);
			BattlePanelGO.SetActive(isOn);
		}

		public void OnMapToggleChanged(bool isOn)
		{
			Singleton<SoundManager>.Instance.PlaySound(9008, false);
			Debug.Log(isOn);
			MapPanelGO.SetActive(isOn);
		}
	}
}
