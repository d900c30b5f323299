/*
 * Wraps a content panel in a frame with an up or down arrow so the frame can point at a world
 * position. Create instantiates the prefab from Resources and parents it, and Awake finds the
 * "Root", "UpArrow" and "BottomArrow" children. Callers put content in with SetPanel, choose
 * Direction, and call CalcArrowPos to show the matching arrow at the panel's edge. SetPosition
 * must come after that, because it reads the arrow's placement and height to move the frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion {
    public class ArrowFrame: MonoBehaviour {
        private Transform _panelPosition;
        private Transform _upArrow;
        private Transform _bottomArrow;
        private ContentSizeFitter _rootSizeFitter;

        public enum ArrowDirection {
            Bottom,
            Up
        }

        private ArrowDirection _direction;

        public ArrowDirection Direction {
            get { return _direction; }
            set { _direction = value; }
        }

        private float _arrowPos = 0.5f;

        public float RelativePosition {
            get { return _arrowPos; }
            set { _arrowPos = value; }
        }

        public static ArrowFrame Create(Transform parent) {
            var rawAsset = Resources.Load<GameObject>("Prefab/Toast/ArrowFrame");
            GameObject arrowframeGo = Object.Instantiate(rawAsset);
            // Passing false keeps the prefab's local layout relative to the new parent instead of
            // preserving its world position.
            arrowframeGo.transform.SetParent(parent, false);
            return arrowframeGo.GetComponent<ArrowFrame>();
        }

        private void Awake() {
            _panelPosition = transform.Find("Root");
            _upArrow = transform.Find("UpArrow");
            _bottomArrow = transform.Find("BottomArrow");
            _rootSizeFitter = _panelPosition.GetComponent<ContentSizeFitter>();
        }

        public void SetPanel(Transform panel) {
            panel.SetParent(_panelPosition, false);
            // A zero localPosition centres the panel on Root's pivot.
            panel.localPosition = Vector2.zero;
        }

        public void SetPosition(Vector2 position) {
            switch (Direction) {
                case ArrowDirection.Bottom: {
                    var arrowCorners = new Vector3[4];
                    (_bottomArrow as RectTransform).GetWorldCorners(arrowCorners);
                    var height = arrowCorners[2].y - arrowCorners[0].y;

                    // This is the world-space vector from the frame's position to the arrow's
                    // pivot, found by transforming the arrow's local position through the frame's
                    // matrix.
                    var offset = transform.localToWorldMatrix.MultiplyPoint3x4(_bottomArrow.transform.localPosition) - transform.position;
                    // The frame moves so the arrow pivot lands one arrow height above the target.
                    // For example, target y 100 and height 20 put the pivot at 120. The Vector2
                    // cast drops z from the result.
                    transform.position = position - (Vector2)offset + new Vector2(0, height);
                    break;
                }
                case ArrowDirection.Up: {
                    var arrowCorners = new Vector3[4];
                    (_upArrow as RectTransform).GetWorldCorners(arrowCorners);
                    var height = arrowCorners[2].y - arrowCorners[0].y;

                    var offset = transform.localToWorldMatrix.MultiplyPoint3x4(_upArrow.transform.localPosition) - transform.position;
                    // In the Up case the arrow pivot ends one arrow height below the target
                    // instead.
                    transform.position = position - (Vector2)offset - new Vector2(0, height);
                    break;
                }
            }
        }

        public void CalcArrowPos() {
            switch (Direction) {
                case ArrowDirection.Bottom: {
                    _upArrow.gameObject.SetActive(false);
                    _bottomArrow.gameObject.SetActive(true);
                    var panelRect = _panelPosition as RectTransform;
                    (transform as RectTransform).sizeDelta = panelRect.rect.size;
                    // The layout is forced to rebuild now so the ContentSizeFitter's preferred
                    // size matches the new content in this same frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(panelRect);

                    // Axis 1 is vertical. The arrow is set half the preferred height plus 4 below
                    // the origin; for example, a preferred height of 100 gives y = -54.
                    var height = LayoutUtility.GetPreferredSize(panelRect, 1);
                    height = height / 2 + 4;
                    _bottomArrow.localPosition = new Vector2(0, -height);
                    break;
                }
                case ArrowDirection.Up: {
                    _upArrow.gameObject.SetActive(true);
                    _bottomArrow.gameObject.SetActive(false);
                    var panelRect = _panelPosition as RectTransform;
                    (transform as RectTransform).sizeDelta = panelRect.rect.size;
                    LayoutRebuilder.ForceRebuildLayoutImmediate(panelRect);

                    var height = LayoutUtility.GetPreferredSize(panelRect, 1);
                    height = height / 2 + 4;
                    // This mirrors the Bottom case, placing the up arrow at +(height/2 + 4).
                    _upArrow.localPosition = new Vector2(0, height);
                    break;
                }
            }
        }
    }
}
