/*
 * Slides a UI element vertically just past the canvas edge and back. Start measures the enclosing
 * canvas's bottom and top in canvas local space and this rect's height. It also records the
 * current local y as the shown position, which ShownPosY can replace after Start. Hide moves past
 * the top or bottom edge depending on Top, either tweened with DOTween or instantly, and Show
 * returns to the recorded y.
 */
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    public class MoveOutOfScreen : MonoBehaviour
    {
        public bool Top;
        
        private float _originalY;
        private float _bottomY;
        private float _upY;
        
        private float _height;

        public float ShownPosY
        {
            set => _originalY = value;
        }

        void Start()
        {
            var canvas = GetComponentInParent<Canvas>();
            var canvasRectTransform = canvas.transform as RectTransform;
            var localCornersCanvas = new Vector3[4];
            // Local corners come as bottom-left, top-left, top-right, bottom-right, so [0].y is
            // the bottom edge and [1].y is the top.
            canvasRectTransform.GetLocalCorners(localCornersCanvas);
            _bottomY = localCornersCanvas[0].y;
            _upY = localCornersCanvas[1].y;
            
            var rectTransform = transform as RectTransform;
            var localCorners = new Vector3[4];
            rectTransform.GetLocalCorners(localCorners);
            _height = localCorners[1].y - localCorners[0].y;

            // Any value given to ShownPosY before Start runs is overwritten here.
            _originalY = transform.localPosition.y;
        }

        public void Hide(bool tween, float time = 0.3f, TweenCallback callback = null)
        {
            // Passing true completes any running tween before killing it, so the new move starts
            // from where that tween would have ended.
            transform.DOKill(true);
            var rectTransform = transform as RectTransform;
            if (tween)
            {
                float targetY;
                if (Top)
                {
                    // Offsetting by the pivot places the element's bottom edge on the canvas top.
                    // For example, top 960, height 200 and pivot 0.5 give 1060.
                    targetY = _upY + _height * rectTransform.pivot.y;
                }
                else
                {
                    // This puts the element's top edge on the canvas bottom. For example, bottom
                    // -960, height 200 and pivot 0.5 give -1060.
                    targetY = _bottomY - _height * (1 - rectTransform.pivot.y);
                }
                // The callback runs only on this tweened path; an instant hide never invokes it.
                transform.DOLocalMoveY(targetY, time).OnComplete(callback);
            }
            else
            {
                float targetY;
                if (Top)
                {
                    targetY = _upY + _height * rectTransform.pivot.y;
                }
                else
                {
                    targetY = _bottomY - _height * (1 - rectTransform.pivot.y);
                }
                transform.localPosition = new Vector3(transform.localPosition.x, targetY, transform.localPosition.z);
            }
        }

        public void Show(bool tween, float time = 0.3f)
        {
            transform.DOKill(true);

            if (tween)
            {
                transform.DOLocalMoveY(_originalY, time);
            }
            else
            {
                transform.localPosition = new Vector3(transform.localPosition.x, _originalY, transform.localPosition.z);
            }
        }
    }
}
