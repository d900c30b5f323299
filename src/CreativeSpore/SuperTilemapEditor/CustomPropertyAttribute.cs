/*
 * Marker attribute with no fields or logic, derived from Unity's PropertyAttribute so that fields
 * can be tagged with it.
 */
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CreativeSpore.SuperTilemapEditor
{
    public class CustomPropertyAttribute : PropertyAttribute
    {
        public CustomPropertyAttribute()
        {
        }
    }
}
