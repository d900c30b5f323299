// Stands in for Unity's Canvas, CanvasGroup and RectTransformUtility: values held, nothing drawn; a canvas covers the fixed screen.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point in the rectangle's local space: through the camera when one is given,
        /// else straight from screen pixels (an overlay canvas).
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f)) : (Vector3)screenPoint;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
