/*
 * Places Effect at this object's position plus the aim direction times MaxDistance, so a unit dir
 * puts it 8 units out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion.Item
{
    public class AimEffectCmp : MonoBehaviour, IAimable
    {
        public Transform Effect;
        public float MaxDistance = 8.0f;

        public void OnAim(Vector2 dir)
        {
            Effect.position = transform.position + (Vector3)dir * MaxDistance;
        }
    }
}
