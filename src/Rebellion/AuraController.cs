/*
 * Applies an aura modifier to units that enter a 2D trigger on this object and removes it when
 * they leave. SetAura must run first: it either adds a trigger circle sized to the modifier's
 * radius or reuses an existing Collider2D, and then tags and layers the object. Units for which
 * ApplyAura succeeds are tracked in mInsideUnits. Disabling or destroying the controller removes
 * the aura from each tracked unit and clears the list, while a tracked unit's death only drops it
 * from the list.
 */
using Rebellion.Abilities;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class AuraController : MonoBehaviour
    {
        Collider2D mCollider;
        AuraModifier mBuffAuraData;
        List<Unit2> mInsideUnits = new List<Unit2>();

        public void SetAura(AuraModifier buffAuraData)
        {
            mBuffAuraData = buffAuraData;
            // A positive radius adds a new trigger circle; zero or a negative radius relies on a
            // Collider2D already present on the object.
            if (mBuffAuraData.Radius > 0)
            {
                mCollider = gameObject.AddComponent<CircleCollider2D>();
                (mCollider as CircleCollider2D).isTrigger = true;
                (mCollider as CircleCollider2D).radius = buffAuraData.Radius;
            }
            else
            {
                mCollider = gameObject.GetComponent<Collider2D>();
            }
            gameObject.tag = Tags.AuraTag;
            mCollider.gameObject.layer = GameLayers.AuraLayer;
        }

        void OnDestroy()
        {
            foreach (var unit in mInsideUnits)
            {
                mBuffAuraData.RemoveAura(unit);
            }
            mInsideUnits.Clear();
        }

        private void OnDisable()
        {
            foreach (var unit in mInsideUnits)
            {
                mBuffAuraData.RemoveAura(unit);
            }
            mInsideUnits.Clear();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Units always count, but bullets and swords count only when the modifier's
            // CollidesWithBullets is set.
            if (collision.CompareTag(Tags.UnitTag)
                || (mBuffAuraData.CollidesWithBullets && collision.CompareTag(Tags.BulletTag))
                || (mBuffAuraData.CollidesWithBullets && collision.CompareTag(Tags.SwordTag)))
            {
                var unit = collision.GetComponentInParent<UnitController>();
                // Only units for which ApplyAura returns true are added to the list that OnDisable
                // and OnDestroy walk.
                if (!unit || !mBuffAuraData.ApplyAura(unit.Data))
                    return;
                mInsideUnits.Add(unit.Data);

                var dieIf = unit.GetComponent<DeathComponent>();
                if (dieIf)
                {
                    //这里会循环添加
                    dieIf.Died += OnCommonUnitDie;
                }
            }
        }

        void OnCommonUnitDie(Unit2 unit)
        {
            // This removes only the list entry, and RemoveAura is not called for the dead unit.
            mInsideUnits.Remove(unit);
        }


        private void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.CompareTag(Tags.UnitTag)
                || (mBuffAuraData.CollidesWithBullets && collision.CompareTag(Tags.BulletTag))
                || (mBuffAuraData.CollidesWithBullets && collision.CompareTag(Tags.SwordTag)))
            {
                var unit = collision.GetComponentInParent<UnitController>();
                // The list entry is dropped only when RemoveAura returns true.
                if (!unit || !mBuffAuraData.RemoveAura(unit.Data))
                    return;
                mInsideUnits.Remove(unit.Data);
            }
        }
    }
}
