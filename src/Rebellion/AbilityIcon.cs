/*
 * Holds one ability slot's sprite and description text, passes touches on through a UnityEvent,
 * and asks the shared ability display to show its description.
 */
using System;
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	[Serializable]
	public class AbilityIconTouchEvent : UnityEngine.Events.UnityEvent<AbilityIcon>
	{
	}

	public class AbilityIcon : MonoBehaviour
	{
		[SerializeField]
		private Image _image;
		private string _description;
		public AbilityIconTouchEvent TouchEvent;

		public void InitData(string imagePath, string description)
		{
			Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(imagePath);
			_image.sprite = sprite;
			_description = description;
		}

		public void DisplayAbilityInfo()
		{
			RectTransform rectTransform = base.transform as RectTransform;
			Vector3[] array = new Vector3[4];
			rectTransform.GetWorldCorners(array);
			// The text is placed one icon-height above the icon's centre, that height being the
			// top-right corner's world y minus the bottom-left's.
			GameUI.Instance.AbilityDisplay.DisPlayAbility(_description, base.transform.position + new Vector3(0f, array[2].y - array[0].y, 0f));
		}

		public void OnTouch()
		{
			if (TouchEvent != null)
			{
				TouchEvent.Invoke(this);
			}
		}
	}
}
