/*
 * Shows one pooled heal display at a position, parented to this object, and plays a throttled
 * sound.
 */
using System;
using UnityEngine;

namespace Rebellion
{
	public sealed class HealEffect : MonoBehaviour
	{
		private TrashManRecycleBin recycleBin;

		private GameObject healDisplay;

		public void Show(Vector3 position)
		{
			if ((bool)healDisplay && healDisplay.activeSelf)
			{
				UnityEngine.Object.Destroy(healDisplay);
			}
			// The recycle bin is looked up once and cached; if TrashMan has none under this name,
			// one is built from the loaded asset and registered.
			if (recycleBin == null)
			{
				string text = "ui/HealDisplay";
				recycleBin = TrashMan.recycleBinForGameObjectName(text);
				if (recycleBin == null)
				{
					GameObject assetData = AssetBundles.AssetBundleManager.LoadAsset<GameObject>(text);
					recycleBin = new TrashManRecycleBin(assetData, text);
					TrashMan.manageRecycleBin(recycleBin);
				}
			}
			healDisplay = recycleBin.Spawn();
			healDisplay.SetActive(value: true);
			healDisplay.transform.position = position;
			healDisplay.transform.SetParent(base.transform);
			Singleton<SoundManager>.Instance.PlayThrottled(9032, base.transform.position, false);
		}
	}
}
