using UnityEngine;

/// <summary>
/// Extensions
/// </summary>
public static class ComponentExtensions {
    /// <summary>
    /// Safe extension to get a component, or add one if it doesn't exist
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component {
        T t = gameObject.GetComponent<T>();  
        // Unity's bool conversion also treats a destroyed component as missing.
        if (!t) {
            t = gameObject.AddComponent<T>();
        }  
        return t;
    }
}
