/*
 * Shows a text message that fades in over 0.3 seconds, stays for the given delay, fades out over
 * 0.3 seconds, then deactivates its object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
	public class GameMessageUI : GameDialogBase
	{
		private Text _messageText;

		protected override void Awake()
		{
			base.Awake();

			this._messageText = base.GetComponent<Text>();
		}

		public void Show(string text, float delay)
		{
			base.gameObject.SetActive(true);

			var color = this._messageText.color;
			// Alpha is zeroed first so the fade-in always starts from transparent.
			color.a = 0f;
			this._messageText.color = color;
			this._messageText.text = text;

			// Killing by instance id cuts off any running sequence before the new one starts.
			DOTween.Kill(this.GetInstanceID(), false);
			var sequence = DOTween.Sequence().SetId(this.GetInstanceID());
			sequence.Append(this._messageText.DOFade(1f, 0.3f));
			var fadeOut = this._messageText.DOFade(0f, 0.3f).SetDelay(delay);
			fadeOut.onComplete += () => this.gameObject.SetActive(false);
			sequence.Append(fadeOut);
		}
	}
}
