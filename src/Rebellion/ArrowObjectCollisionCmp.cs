/*
 * On hitting an object collider, spawns a recycled effect attached to the target at the arrow's
 * position and rotation, then defers to the base class for the hit result.
 */
namespace Rebellion
{
    using Rebellion.AssetBundles;
    using UnityEngine;

    public sealed class ArrowObjectCollisionCmp : BulletObjectCollisionCmp
    {
        [ParameterHint]
        public string AttachEffectPrefab;

        public float Duration = 1;

        public override HitResult Process(Collider2D target)
        {
            if (!string.IsNullOrEmpty(this.AttachEffectPrefab))
            {
                var obj = AssetBundleManager.GetRecycledGameObject(this.AttachEffectPrefab, true);
                // Parenting first lets the effect follow the target after its world pose is set.
                obj.transform.parent = target.transform;
                obj.transform.rotation = base.transform.rotation;
                obj.transform.position = base.transform.position;
            }

            return base.Process(target);
        }
    }
}
