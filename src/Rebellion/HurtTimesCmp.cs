/*
 * Damage receiver that ignores damage amounts and kills the unit after a fixed number of accepted
 * hits, counted down from Times.
 */
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(DeathComponent))]
    public sealed class HurtTimesCmp : HurtBaseCmp, IInitializable, IDestroyListener
    {
        private int remainingHits;
        private DeathComponent deathComponent;

        public int Times = 1;

        protected override void Awake()
        {
            base.Awake();
            deathComponent = GetComponent<DeathComponent>();
        }

        public void Init(Unit2 unit)
        {
            // Init and OnDestroyed both reset the counter, so a reused unit starts with the full
            // count.
            remainingHits = Times;
        }

        public void OnDestroyed(Unit2 unit, bool immediate)
        {
            remainingHits = Times;
        }

        public override bool TakeDamage(Unit2 attacker, DamageInfo damageInfo)
        {
            if (!CanTakeDamage(attacker, damageInfo))
            {
                return false;
            }

            // Death fires only when the count reaches exactly zero, and later hits push it
            // negative without dying again. With Times = 1, the first accepted hit kills.
            remainingHits--;
            if (remainingHits == 0)
            {
                deathComponent.Die(null, null ,true);
            }

            return true;
        }
    }
}
