/*
 * Instantiates the Mask prefab under a parent, optionally lowering its image alpha, and raises
 * ClickEvent when the mask is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class MaskUI : MonoBehaviour
	{
		/// <summary>
		/// クリック時に行うイベント
		/// </summary>
		public Action ClickEvent;
		/// <summary>
		/// Maskを生成する
		/// </summary>
		public static MaskUI Create(Transform am_pParent,float am_pAlpha = 1.0f)
		{
			GameObject maskProto = Resources.Load<GameObject>("Prefab/Mask");
			GameObject maskInstance = Instantiate(maskProto);
			maskInstance.transform.SetParent(am_pParent, false);
			// At 1.0 or above, the prefab's own alpha is kept unchanged.
			if (am_pAlpha < 1.0f)
			{
				Image maskimg = maskInstance.GetComponent<Image>();
				var color = maskimg.color;
				color.a = am_pAlpha;
				maskimg.color = color;
			}
			return maskInstance.GetComponent<MaskUI>();
		}

		/// <summary>
		/// クリックされた
		/// </summary>
		public void OnClicked()
		{
			// With no subscriber, a click does nothing.
			if (ClickEvent != null)
			{
				ClickEvent();
			}
		}
	}
	
}
