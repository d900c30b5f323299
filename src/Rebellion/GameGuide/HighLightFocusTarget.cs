/*
 * Drives a tutorial spotlight on a UI canvas: a darkening mask image whose material takes a circle
 * center and radius through _Center and _Silder, a highlight image kept the same size and position
 * as that circle, and a Spine arrow beside it. The three Focus methods convert a target into
 * canvas-local targetCenter and targetRadius, place the arrow, and start a fade-in together with
 * smoothed radius and center animations; each returns a promise fulfilled once all three finish.
 * The mask's raycastTarget doubles as the active flag: while it is on, Update treats a touch
 * beginning inside the target circle as the end of the step, which disables it, fades everything
 * out and then raises OnTargetTouched.
 */
using Promises;
using DG.Tweening;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion.GameGuide
{
    public class HighLightFocusTarget : MonoBehaviour
    {
        public enum Direction2
        {
            up,
            down,
            left,
            right,
        }

        /// <summary>
        /// Per-frame change below which the smoothing routines count as settled; the value is left
        /// where it is and not snapped to the target.
        /// </summary>
        private const float Epsilon = 0.01f;
        public Canvas Canvas;
        public SkeletonGraphic ArrowGraphic
        {
            get
            {
                return arrowGraphic;
            }
        }

        private Vector3 targetCenter;
        private Material maskMaterial;
        private float targetRadius;
        private float currentRadius;
        private Vector3 currentCenter = Vector3.zero;
        private Image maskImage;
        private Image highlightImage;
        private SkeletonGraphic arrowGraphic;
        private Coroutine sliderCoroutine;
        private float radiusVelocity;
        private Coroutine moveCoroutine;
        /// <summary>
        /// Reused buffer for GetWorldCorners, which fills it bottom-left, top-left, top-right,
        /// bottom-right.
        /// </summary>
        private Vector3[] corners = new Vector3[4];
        private Vector3 centerVelocity = Vector3.zero;
        private DG.Tweening.Tweener maskTween;
        private DG.Tweening.Tweener highlightTween;
        private DG.Tweening.Tweener arrowTween;
        private Coroutine maskTouchCoroutine;

        public event Action OnTargetTouched;

        private void Awake()
        {
            maskImage = GetComponent<Image>();
            highlightImage = transform.Find("HighLightImage").GetComponent<Image>();
            arrowGraphic = transform.Find("Arrow").GetComponent<SkeletonGraphic>();
            maskMaterial = maskImage.materialForRendering;
            maskMaterial.SetVector("_Center", currentCenter);
            maskMaterial.SetFloat("_Silder", currentRadius);
            SetHighlightSize(currentRadius * 2);
        }

        private void Update()
        {
            // Touches are ignored unless a focus or MaskTouchEvent has switched on raycastTarget.
            if (!maskImage.raycastTarget)
            {
                return;
            }
            if (Input.touchCount > 0)
            {
                var touches = Input.touches;
                var index = 0;
                // Every path through the loop breaks or returns, so only the first touch is
                // examined, and only when it has just begun.
                while (index < touches.Length)
                {
                    var touch = touches[index];
                    if (touch.phase != TouchPhase.Began)
                    {
                        break;
                    }
                    Vector2 touchPosition = touch.position;
                    touchPosition = ScreenPointToCanvasPos(Canvas, touchPosition);
                    // The hit test uses the final targetCenter and targetRadius, not the animated
                    // values, so a tap counts even before the circle finishes shrinking.
                    if (Vector3.Magnitude((Vector3)touchPosition - targetCenter) < targetRadius)
                    {
                        EndHighLight();
                        return;
                    }

                    break;
                }
            }
        }

        private void SetHighlightSize(float size)
        {
            var sizeDelta = highlightImage.rectTransform.sizeDelta;
            // Converts a diameter in canvas units to a scale of the image's own size; a 100 by 100
            // image asked for 50 gets scale 0.5.
            highlightImage.transform.localScale = new Vector3(size / sizeDelta.x, size / sizeDelta.y, 1);
        }

        private IEnumerator SliderRoutine(Action onComplete)
        {
            while (true)
            {
                // SmoothDamp with a 0.15 second smooth time; radiusVelocity carries over between
                // frames and between runs.
                var radius = Mathf.SmoothDamp(currentRadius, targetRadius, ref radiusVelocity, 0.15f);
                if (Mathf.Abs(radius - currentRadius) > Epsilon)
                {
                    currentRadius = radius;
                    maskMaterial.SetFloat("_Silder", currentRadius);
                    SetHighlightSize(currentRadius * 2);
                    yield return 0;
                    continue;
                }
                // Also reached on the first pass when the radius is already within Epsilon of the
                // target, so the promise can be fulfilled without waiting a frame.
                onComplete?.Invoke();
                sliderCoroutine = null;
                yield break;
            }
        }

        private IPromise2 AnimateSlider()
        {
            var promise = new Promise();
            if (sliderCoroutine != null)
            {
                // Stopping the previous run means its onComplete never fires, so a promise
                // returned by an earlier call stays unfulfilled.
                StopCoroutine(sliderCoroutine);
            }
            sliderCoroutine = StartCoroutine(SliderRoutine(() => promise.Fulfill()));
            return promise;
        }

        private IEnumerator MoveRoutine(Action onComplete)
        {
            while (true)
            {
                var center = Vector3.SmoothDamp(currentCenter, targetCenter, ref centerVelocity, 0.15f);
                // Settled only when no axis moved more than Epsilon in this frame.
                if (Mathf.Abs(center.x - currentCenter.x) > Epsilon
                    || Mathf.Abs(center.y - currentCenter.y) > Epsilon
                    || Mathf.Abs(center.z - currentCenter.z) > Epsilon
                    )
                {
                    currentCenter = center;
                    maskMaterial.SetVector("_Center", currentCenter);
                    // The highlight image follows the same center as the mask's _Center, so the
                    // two stay aligned throughout the move.
                    highlightImage.transform.localPosition = currentCenter;
                    yield return 0;
                    continue;
                }
                onComplete?.Invoke();
                moveCoroutine = null;
                yield break;
            }
        }

        private IPromise2 AnimateMove()
        {
            var promise = new Promise();
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
            }
            moveCoroutine = StartCoroutine(MoveRoutine(() => promise.Fulfill()));
            return promise;
        }

        private IPromise2 Fade(float alpha, float duration)
        {
            if (maskTween != null)
            {
                // Previous tweens are killed before new ones start, so two fades never fight; a
                // killed tween's onComplete does not run, leaving that call's promises pending.
                maskTween.Kill();
            }
            if (highlightTween != null)
            {
                highlightTween.Kill();
            }
            if (arrowTween != null)
            {
                arrowTween.Kill();
            }
            var maskPromise = new Promise();
            maskTween = maskImage.DOFade(alpha, duration);
            maskTween.onComplete += () =>
            {
                maskPromise.Fulfill();
                maskTween = null;
            };
            var highlightPromise = new Promise();
            highlightTween = highlightImage.DOFade(alpha, duration);
            highlightTween.onComplete += () =>
            {
                highlightPromise.Fulfill();
                highlightTween = null;
            };
            var arrowPromise = new Promise();
            arrowTween = arrowGraphic.DOFade(alpha, duration);
            arrowTween.onComplete += () =>
            {
                arrowPromise.Fulfill();
                arrowTween = null;
            };
            return Promise.WhenAll(maskPromise, highlightPromise, arrowPromise);
        }

        private void PlaceArrow(Direction2 direction)
        {
            // The arrow sits 10 canvas units outside the circle on the chosen side: radius 40 at
            // (0, 0) with up gives (0, 50).
            var offset = targetRadius + 10;
            switch (direction)
            {
                case Direction2.up:
                    arrowGraphic.transform.localPosition = targetCenter + new Vector3(0, offset);
                    break;
                case Direction2.down:
                    arrowGraphic.transform.localPosition = targetCenter + new Vector3(0, -offset);
                    break;
                case Direction2.left:
                    arrowGraphic.transform.localPosition = targetCenter + new Vector3(-offset, 0);
                    break;
                case Direction2.right:
                    arrowGraphic.transform.localPosition = targetCenter + new Vector3(offset, 0);
                    break;
            }
        }

        public IPromise2 FocusTarget(Image target, Direction2 direction = Direction2.up)
        {
            var promise = new Promise();
            target.rectTransform.GetWorldCorners(corners);
            // Measures the diagonal between bottom-left and top-right in canvas space;
            // targetRadius is half of this half-diagonal, so a 200 by 100 target (diagonal about
            // 223.6) gets a radius of about 55.9.
            var halfDiagonal = Vector2.Distance(Canvas.transform.worldToLocalMatrix.MultiplyPoint3x4(corners[0]), Canvas.transform.worldToLocalMatrix.MultiplyPoint3x4(corners[2])) / 2;
            targetRadius = halfDiagonal / 2;
            // The x midpoint comes from the bottom edge and the y midpoint from the left edge; the
            // resulting point goes through ScreenPointToCanvasPos as a screen position.
            var centerX = corners[0].x + (corners[3].x - corners[0].x) / 2;
            var centerY = corners[0].y + (corners[1].y - corners[0].y) / 2;
            var canvasPos = ScreenPointToCanvasPos(Canvas, new Vector3(centerX, centerY, 0));
            // The Vector4 converts to Vector3 with z of zero.
            targetCenter = new Vector4(canvasPos.x, canvasPos.y);
            maskImage.raycastTarget = true;
            PlaceArrow(direction);
            // The fade, radius and center animations start together. The returned promise is
            // completed through AndThen on what WhenAll builds from them.
            Promise.WhenAll(Fade(0.7f, 0.3f), AnimateSlider(), AnimateMove())
                .AndThen(() => promise.Fulfill());
            return promise;
        }

        public IPromise2 FocusPosition(Vector2 position, float size, Direction2 direction = Direction2.up)
        {
            var promise = new Promise();
            // size is a diameter in canvas units.
            targetRadius = size / 2;
            // The return value is ignored, so a position behind the camera centers the spotlight
            // at the canvas origin.
            WorldToCanvasPos(position, out targetCenter);
            maskImage.raycastTarget = true;
            PlaceArrow(direction);
            Promise.WhenAll(Fade(0.7f, 0.3f), AnimateSlider(), AnimateMove())
                .AndThen(() => promise.Fulfill());
            return promise;
        }

        public IPromise2 FocusScreenPoint(Vector2 position, float size, Direction2 direction = Direction2.up)
        {
            var promise = new Promise();
            targetRadius = size / 2;
            targetCenter = ScreenPointToCanvasPos(Canvas, position);
            maskImage.raycastTarget = true;
            PlaceArrow(direction);
            Promise.WhenAll(Fade(0.7f, 0.3f), AnimateSlider(), AnimateMove())
               .AndThen(() => promise.Fulfill());
            return promise;
        }

        public Vector2 ScreenPointToCanvasPos(Canvas canvas, Vector3 screenPoint)
        {
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform,
                screenPoint, canvas.worldCamera, out localPoint);
            return localPoint;
        }

        public bool WorldToCanvasPos(Vector3 worldPosition, out Vector3 canvasPosition)
        {
            var viewportPoint = CameraController.Instance.CameraComponent.WorldToViewportPoint(worldPosition);
            if (viewportPoint.z < 0)
            {
                canvasPosition = Vector3.zero;
                return false;
            }
            // Shifting by 0.5 moves the origin to the viewport center, matching a canvas whose
            // local origin is its middle.
            viewportPoint.x -= 0.5f;
            viewportPoint.y -= 0.5f;
            var pixelRect = Canvas.pixelRect;
            Vector3 pixelPosition = new Vector3(pixelRect.width * viewportPoint.x, pixelRect.height * viewportPoint.y, 0);
            canvasPosition = pixelPosition;
            var canvasRect = Canvas.transform as RectTransform;
            // Rescales from screen pixels to canvas units: viewport x 0.75 on a 1920 pixel canvas
            // gives 480, and dividing by 1920 / 1080 for a 1080 wide canvas rect gives 270.
            canvasPosition.x /= UnityEngine.Screen.width / canvasRect.rect.size.x;
            canvasPosition.y /= UnityEngine.Screen.height / canvasRect.rect.size.y;
            return true;
        }

        public void Clear()
        {
            // Drops every subscriber and stops touch detection but starts no fade, so the overlay
            // stays visible until faded elsewhere.
            OnTargetTouched = null;
            maskImage.raycastTarget = false;
        }

        public IPromise2 MaskTouchEvent(float duration)
        {
            var promise = new Promise();
            if (maskTouchCoroutine != null)
            {
                StopCoroutine(maskTouchCoroutine);
            }
            maskTouchCoroutine = StartCoroutine(MaskTouchRoutine(duration, () => promise.Fulfill()));
            return promise;
        }

        private IEnumerator MaskTouchRoutine(float duration, Action onComplete)
        {
            // While on, the mask blocks touches to what lies beneath; the flag is switched off at
            // the end even if a focus turned it on meanwhile.
            maskImage.raycastTarget = true;
            yield return new WaitForSeconds(duration);
            maskImage.raycastTarget = false;
            onComplete();
        }

        public void EndHightLightDelay(float delay)
        {
            // The delayed call is not stored, so nothing here can cancel it once started.
            base.StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(delay, () => EndHighLight()));
        }

        private void EndHighLight()
        {
            // Switched off before the fade so Update cannot trigger a second end while fading out;
            // subscribers are notified only after all three fades reach zero.
            maskImage.raycastTarget = false;
            Fade(0, 0.3f)
                .AndThen(() => RaiseTargetTouched());
        }

        private void RaiseTargetTouched()
        {
            OnTargetTouched?.Invoke();
        }
    }
}
