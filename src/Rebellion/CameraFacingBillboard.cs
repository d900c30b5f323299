/*
 * Each frame, after other updates, turns this object to the camera's orientation so it faces the
 * screen. If no camera is assigned, it takes the camera controller's camera when enabled.
 */
namespace Rebellion
{
    using UnityEngine;

    public class CameraFacingBillboard : MonoBehaviour
    {
        
        public Camera m_Camera;

        void OnEnable()
        {
            if (!m_Camera)
            {
                m_Camera = CameraController.Instance.CameraComponent;
            }
        }

        void LateUpdate()
        {
            // Looking along the camera's forward, with the camera's up as the up vector, copies
            // the camera rotation instead of aiming at the camera's position.
            transform.LookAt(transform.position + m_Camera.transform.rotation * Vector3.forward,
                m_Camera.transform.rotation * Vector3.up);
        }
    }
}
