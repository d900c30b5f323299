using UnityEngine;

namespace Rebellion.Item
{
    /// <summary>
    /// A weapon component that turns toward the aim direction.
    /// </summary>
    public interface IAimable
    {
        void OnAim(Vector2 dir);
    }
}
