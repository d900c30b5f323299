/*
 * Passes 2D trigger entries by units or bullets to TriggerEnterEvent subscribers, handing them the
 * UnitController found on the colliding object or its parents. Entries without one are ignored,
 * and subscribers are dropped on destroy.
 */
using System;
using UnityEngine;
namespace Rebellion
{
    public class EnterTriggerDetector : MonoBehaviour
    {
        public Action<UnitController> TriggerEnterEvent;

        void OnDestroy() {
            if ( TriggerEnterEvent != null ) {
                TriggerEnterEvent = null;
            }
        }

        void OnTriggerEnter2D(Collider2D collision) {
            if (collision.CompareTag(Tags.UnitTag) || collision.CompareTag(Tags.BulletTag))
            {
                var unit = collision.GetComponentInParent<UnitController> ();
                if (!unit)
                    return;
                if ( TriggerEnterEvent != null ) {
                    TriggerEnterEvent (unit);
                }
            }
        }
    }
}
