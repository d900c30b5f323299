/*
 * Shows a guide message by setting the sibling Text's content and local position; hiding only
 * clears the text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion.GameGuide
{
	public class GuideUIDialog : MonoBehaviour
	{
		private Text label;

		private void Awake()
		{
			label = GetComponent<Text>();
		}

		public void ShowText(string text, Vector2 position)
		{
			label.text = text;
			label.transform.localPosition = position;
		}

		public void HideText()
		{
			label.text = null;
		}
	}
}
