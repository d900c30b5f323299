/*
 * Once, at Start, pins this RectTransform's anchors to the parent's centre and applies the
 * serialized anchored position and size. Both values are then measured from that centre whatever
 * anchors the prefab had; later edits to the fields are not applied again.
 */
using UnityEngine;

namespace Rebellion
{
    public sealed class KeepCanvasPos : MonoBehaviour {
        [SerializeField] private Vector2 _anchorPosition;
        [SerializeField] private Vector2 _sizeDelta;
        // Start is called before the first frame update
        void Start() {
            var rectTransform = this.GetComponent<RectTransform>();
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = _anchorPosition;
            rectTransform.sizeDelta = _sizeDelta;
        }
    }
}
