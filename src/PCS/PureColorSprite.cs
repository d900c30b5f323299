using UnityEngine;

namespace PCS
{
    /// <summary>
    /// Put this component on a sprite GameObject to make it pure color.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer)), ExecuteInEditMode]
    public class PureColorSprite : MonoBehaviour
    {
        private void Awake()
        {
            ChangeMaterial();
        }
        /// <summary>
        /// Together with ExecuteInEditMode, this reapplies the material while the scene is drawn in
        /// the editor.
        /// </summary>
        private void OnDrawGizmos()
        {
            ChangeMaterial();
        }
        private void ChangeMaterial()
        {
            var material = GetComponent<SpriteRenderer>().sharedMaterial;
            // Replaces the material only when it is missing or uses another shader, so repeated
            // gizmo calls do not create a new material each time.
            if (!material || material.shader.name != "Custom/PureColor")
            {
                GetComponent<SpriteRenderer>().material = 
                new Material(Shader.Find("Custom/PureColor"));
            }
        }
        /// <summary>
        /// Set this sprite to a specified color.
        /// </summary>
        public void SetColor(Color color)
        {
            // Ensures the PureColor material first, so the _Color edit lands on it.
            ChangeMaterial();
            GetComponent<SpriteRenderer>().sharedMaterial.SetColor("_Color", color);
        }
    }
}
