/*
 * Shows a text message popup at a position and hides it again; the icon child is always hidden
 * when a message is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class ItemMessageUI : GameDialogBase
	{
		private Transform icon;

		private Text messageText;

		private Text iconText;

		protected override void Awake()
		{
			base.Awake();
			Transform transform = base.transform.Find("Panel");
			messageText = transform.Find("Text").GetComponent<Text>();
			icon = transform.Find("Icon");
			iconText = icon.GetComponentInChildren<Text>();
			// The dialog starts hidden once its children are looked up, so it appears only through
			// ShowItemMessage.
			base.gameObject.SetActive(value: false);
		}

		public void ShowItemMessage(string message, Vector2 position)
		{
			base.gameObject.SetActive(value: true);
			messageText.text = message;
			// The Vector2 is assigned to a world position, so z becomes zero.
			base.transform.position = position;
			icon.gameObject.SetActive(value: false);
		}

		public void ShowItemMessage(string message, string detail, Vector2 position)
		{
			base.gameObject.SetActive(value: true);
			messageText.text = message;
			base.transform.position = position;
			icon.gameObject.SetActive(value: false);
		}

		public void Hide()
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
