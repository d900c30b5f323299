// Stands in for Unity's Camera: an orthographic view on a fixed screen whose point conversions follow the camera's position and size; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_All = new List<Camera>();
        private Matrix4x4? projection;

        public Camera()
        {
            lock (s_All)
                s_All.Add(this);
        }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                lock (s_All)
                {
                    s_All.RemoveAll(c => c == null);
                    foreach (Camera camera in s_All)
                        if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                            return camera;
                }
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        public Matrix4x4 projectionMatrix
        {
            // Always the orthographic matrix here, whatever the camera's mode, where Unity's
            // default camera is perspective.
            get => projection ?? Orthographic();
            set => projection = value;
        }

        public void ResetProjectionMatrix() => projection = null;

        private Matrix4x4 Orthographic()
        {
            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = 1f / (orthographicSize * aspect);
            m.m11 = 1f / orthographicSize;
            // Unity's default clip planes: near 0.3, far 1000.
            m.m22 = -2f / (1000f - 0.3f);
            m.m23 = -(1000f + 0.3f) / (1000f - 0.3f);
            return m;
        }

        /// <summary>
        /// Uses only the camera's position and orthographicSize, never its rotation or
        /// projectionMatrix, unlike Unity, which maps through both; z is the plain difference in
        /// world z.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = position - transform.position;
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) =>
            transform.position + new Vector3((position.x - 0.5f) * 2f * orthographicSize * aspect, (position.y - 0.5f) * 2f * orthographicSize, position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
    }

    /// <summary>Named by a RequireComponent; nothing is drawn.</summary>
    public class Graphics
    {
    }
}
