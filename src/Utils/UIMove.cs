/*
 * On Start, tweens this RectTransform's anchored position to Destination over Duration seconds
 * with the chosen easing, independent of Time.timeScale.
 */
using UnityEngine;
using DG.Tweening;

namespace Utils
{
    public class UIMove : MonoBehaviour
    {
        public Vector2 Destination;
        public float Duration = .3f;
        public Ease Ease = Ease.OutExpo;

        private void Start()
        {
            var uiRect = transform as RectTransform;

            uiRect.DOAnchorPos(Destination, Duration).SetEase(Ease).SetUpdate(UpdateType.Normal, true);
        }
    }

}
