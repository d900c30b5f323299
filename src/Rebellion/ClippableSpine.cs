using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Clips the skeleton that this object's renderer draws at a plane through plane1Position;
    /// UpdateMaterial hands the moved plane to the material.
    /// </summary>
    public class ClippableSpine : MonoBehaviour
    {
        public Vector3 plane1Position;

        public void UpdateMaterial()
        {
            Renderer skeletonRenderer = GetComponent<Renderer>();
            if (skeletonRenderer != null)
            {
                skeletonRenderer.material.SetVector("_Plane1Position", plane1Position);
            }
        }
    }
}
