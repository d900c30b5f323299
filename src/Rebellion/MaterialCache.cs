/*
 * Lazily creates and caches one Material per shader name, so repeated requests for the same shader
 * share a single instance. The static strings are shader names callers can pass in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 材质资源管理器
    /// </summary>
    public sealed class MaterialCache : Singleton<MaterialCache>
    {
        public static string BlackImageShader = "Custom/Black Image";
        public static string BlackSpriteShader = "Custom/Black Sprite";
        public static string GrayscaleShader = "Custom/Grayscale";
        public static string WhiteImageShader = "Custom/White Image";

        Dictionary<string, Material> materials;

        public MaterialCache()
        {
            materials = new Dictionary<string, Material>();
        }

        public Material GetMaterial(string shaderName)
        {
            if (materials.TryGetValue(shaderName, out Material material))
                return material;

            material = new Material(Shader.Find(shaderName));
            // The first request for a name builds the material from Shader.Find, and every later
            // request returns this same cached object.
            materials.Add(shaderName, material);
            return material;
        }
    }
}
