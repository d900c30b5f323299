/*
 * Runs base hit processing first and acts only when the result is Hitted. An active unit, or a
 * target with no UnitController, makes the arrow die with no effect. Otherwise an effect is
 * attached to the target's body or collider before the arrow dies.
 */
namespace Rebellion
{
    using Rebellion.AssetBundles;
    using UnityEngine;

    public sealed class ArrowUnitCollisionCmp : BulletUnitCollisionCmp
    {
        [ParameterHint]
        public string AttachEffectPrefab;

        public float Duration = 1;

        public override HitResult Process(Collider2D target)
        {
            var result = base.Process(target);
            if (result == HitResult.Hitted)
            {
                UnitController unitCmp = target.GetComponentInParent<UnitController>();
                // An active unit, or a target with no UnitController, skips the effect entirely.
                if (unitCmp == null || unitCmp.Data.IsActive)
                {
                    if (this.HasDie)
                    {
                        this.Die.Die(null, null, true);
                    }

                    return result;
                }

                if (!string.IsNullOrEmpty(this.AttachEffectPrefab))
                {
                    var obj = AssetBundleManager.GetRecycledGameObject(this.AttachEffectPrefab, true);

                    // A spine model takes the effect through its own body attachment; other
                    // targets simply parent it to the hit collider.
                    ModelSpineCmp cmp = target.GetComponentInParent<ModelSpineCmp>();
                    if (cmp)
                    {
                        cmp.AttachBodyEffect(obj);
                    }
                    else
                    {
                        obj.transform.parent = target.transform;
                    }

                    obj.transform.rotation = base.transform.rotation;
                    obj.transform.position = base.transform.position;
                }

                // The arrow dies only when it has a Die component, after the effect is placed.
                if (this.HasDie)
                {
                    this.Die.Die(null, null, true);
                }
            }

            return result;
        }
    }
}
