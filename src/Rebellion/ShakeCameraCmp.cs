/*
 * Holds camera-shake settings set in the inspector and passes them unchanged to the shared camera
 * controller each time Shake is called.
 */
namespace Rebellion
{
    using UnityEngine;

    public sealed class ShakeCameraCmp : MonoBehaviour
    {
        [Header("震动参数")]
        [InspectorText("振动幅度")]
        public float Offset;
        [InspectorText("震动衰减")]
        public float Damping;
        [InspectorText("震动频数")]
        public float Frequency;
        [InspectorText("震动时间")]
        public float Duration;
        [InspectorText("震动方式")]
        public CameraController.ShakeType ShakeStyle;

        public void Shake()
        {
            CameraController.Instance.Shake(Offset,Damping,Frequency,Duration, ShakeStyle);
        }

    }
}
