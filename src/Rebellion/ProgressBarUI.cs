/*
 * Drives a world-positioned fill bar that fades in and out. Its fill is exposed through Progress,
 * and Show and Hide tween the CanvasGroup alpha under this object's instance id.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class ProgressBarUI : GameDialogBase
    {
        Image progress;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Maps straight onto Image.fillAmount, which Unity uses in the 0 to 1 range.
        /// </summary>
        public float Progress
        {
            get { return progress.fillAmount; }
            set { progress.fillAmount = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            progress = transform.Find("Image").GetComponent<Image>();
            _canvasGroup = GetComponent<CanvasGroup>();
            // Starts hidden, so the first Show fades in from an inactive state.
            gameObject.SetActive(false);
        }

        public void Show(Vector3 worldPos)
        {
            transform.position = worldPos;
            gameObject.SetActive(true);
            // Killing the pending fade first stops an earlier Hide from deactivating the bar after
            // it has been shown again. Its onComplete does not run when the tween is killed
            // without completing.
            DOTween.Kill(GetInstanceID(), false);
            _canvasGroup.DOFade(1.0f, 0.3f).SetId(GetInstanceID());
        }

        public void Hide()
        {
            DOTween.Kill(GetInstanceID(), false);
            // The object is deactivated only when the 0.3 s fade-out finishes.
            _canvasGroup.DOFade(0.0f, 0.3f).SetId(GetInstanceID()).onComplete += () => gameObject.SetActive(false);
        }
    }
}
