using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Promises;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Rebellion
{
	public class GameDialogBoxUI : GameDialogBase
	{
		public Vector3 MinScale = new Vector3(0.9f, 0.9f, 1.0f);
		public Vector3 MaxScale = Vector3.one; 
		public float Duration = 0.3f;
		public float MinAlpha = 0.0f;
		public float MaxAlpha = 1.0f;

		public event System.Action<GameDialogBoxUI> Hidden;

		private RectTransform _arrowRectTransform;
		private Text _boxText;
		private RectTransform _panelRectTransform;
		private CanvasGroup _canvasGroup;

		protected override void Awake()
		{
			base.Awake();

			this._arrowRectTransform = this.transform.Find("Arrow") as RectTransform;
			this._panelRectTransform = this.transform.Find("Panel") as RectTransform;
			this._boxText = this._panelRectTransform.Find("Text").GetComponent<Text>();
			this._canvasGroup = this.transform.GetComponent<CanvasGroup>();
			// The children are cached first; the dialog then stays hidden until popped.
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// Pop dialog next to target transform and set auto hide.
		/// </summary>
		public void PopDialogAutoHide(string text, Transform target, Vector3 offset, float arrowOffset = 0.85f)
		{
			StopAllCoroutines();

			var worldPosition = target.position + offset;
			// This overload stops all coroutines and starts the hide timer, so the follow
			// coroutine has to start after it.
			PopDialogAutoHide(text, worldPosition, arrowOffset);

			// Set position
			var selfRT = this.transform as RectTransform; 
			// The condition always returns false, so the box follows the target every frame until
			// the next pop or hide stops it.
			StartCoroutine(Utils.CoroutineHelper.WaitUntilCondition(() =>
			{
				worldPosition = target.position + offset;
				var arrowPositionX = arrowOffset * selfRT.rect.width;
				var arrowAnchoredPos = new Vector2(arrowPositionX, this._arrowRectTransform.anchoredPosition.y);
				this._arrowRectTransform.anchoredPosition = arrowAnchoredPos; // Set arrow pos
				this.transform.position = worldPosition; // Reset dialog box
				selfRT.anchoredPosition -= new Vector2(arrowAnchoredPos.x - selfRT.pivot.x * selfRT.rect.width,
					arrowAnchoredPos.y - selfRT.pivot.y * selfRT.rect.height); // Calculate offset
				return false;
			}, null));
		}

		/// <summary>
		/// Pop dialog on bottom x_center and set auto hide.
		/// </summary>
		public void PopDialogAutoHide(string text, Vector2 worldPosition, float arrowOffset = 0.85f)
		{
			// Cancels an earlier hide timer, so only the newest pop's 3 s applies.
			StopAllCoroutines();

			PopDialog(text, worldPosition, arrowOffset);

			// Start hide timer
			StartCoroutine(WaitForPopDialogTimer(3.0f, () =>
			{
				this.HideDialog();
			}));
		}

		/// <summary>
		/// Pop dialog on target world position and arrow offset.
		/// </summary>
		/// <param name="text">Dialog box display text</param>
		/// <param name="worldPosition">World position</param>
		/// <param name="arrowOffset">Arrow position x: 0 - 1 (One = Panel.rect.width)</param>
		public IPromise2 PopDialog(string text, Vector2 worldPosition, float arrowOffset = 0.85f)
		{
			var promise = new Promise();

			// Reset UI dialog
			this._boxText.text = text;
			this.gameObject.SetActive(true);

			// Update dialog box size
			LayoutRebuilder.ForceRebuildLayoutImmediate(this._panelRectTransform); // Get context preferred size
			var selfRT = this.transform as RectTransform;
			(this.transform as RectTransform).sizeDelta = this._panelRectTransform.rect.size; // Treat DialogBox as panel border

			// Update arrow pos
			var arrowPositionX = arrowOffset * selfRT.rect.width;
			// With width 200, pivot x 0.5 and arrowOffset 0.85, the arrow sits at 170, and the box
			// then shifts 70 left so the arrow lands on worldPosition.
			var arrowAnchoredPos = new Vector2(arrowPositionX, this._arrowRectTransform.anchoredPosition.y);
			this._arrowRectTransform.anchoredPosition = arrowAnchoredPos;

			// Update dialog box pos
			this.transform.position = worldPosition;

			// Calculate offset
			selfRT.anchoredPosition -= new Vector2(arrowAnchoredPos.x - selfRT.pivot.x * selfRT.rect.width, arrowAnchoredPos.y - selfRT.pivot.y * selfRT.rect.height);

			this.transform.localScale = this.MinScale;

			// Save instance id to tween
			DOTween.Kill(this.GetInstanceID(), false);
			// The scale tween carries the instance id so the next pop or hide can kill it. If it
			// is killed, this promise is never resolved.
			this.transform.DOScale(this.MaxScale, this.Duration)
				.SetEase(Ease.OutBack)
				.SetId(this.GetInstanceID())
				.onComplete += () =>
				{
					promise.Resolve();	// Resolve after animation completed
				};

			this._canvasGroup.alpha = MinAlpha;
			this._canvasGroup.DOFade(MaxAlpha, Duration);

			return promise;
		}

		public IPromise2 HideDialog()
		{
			StopAllCoroutines();

			var promise = new Promise();

			// Always shrinks from full size, whatever the current scale.
			this.transform.localScale = this.MaxScale;

			DOTween.Kill(this.GetInstanceID(), false);
			this.transform.DOScale(this.MinScale, this.Duration)
				.SetEase(Ease.InBack)
				.SetId(this.GetInstanceID())
				.onComplete += () =>
				{
					// Hidden is raised only after the object is deactivated.
					this.gameObject.SetActive(false);
					if (this.Hidden != null) this.Hidden(this);

					promise.Resolve();	// Resolve after animation completed
				};

			this._canvasGroup.alpha = MaxAlpha;
			this._canvasGroup.DOFade(MinAlpha, Duration);

			return promise;
		}

		private IEnumerator WaitForPopDialogTimer(float delay, System.Action callback)
		{
			yield return new WaitForSeconds(delay);
			callback();
		}
	}
}
