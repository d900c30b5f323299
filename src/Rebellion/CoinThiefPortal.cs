/*
 * Portal trigger that passes any creep unit whose collider enters it to the assigned
 * HitCoinController; colliders with no UnitController in their parents, and non-creep units, are
 * ignored.
 */
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    public class CoinThiefPortal : MonoBehaviour
    {
        public HitCoinController ctrl;
        void Start()
        {

        }
        private void OnTriggerEnter2D(Collider2D collision)
        {

            UnitController uc = collision.GetComponentInParent<UnitController>();
            if (uc == null)
            {
                return;
            }
            if (uc.Data.Kind == UnitKind2.Creep)
            {
                ctrl.ThiefEnterPortal(uc);
            }
        }
    }
}
