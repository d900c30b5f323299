/*
 * Turns damage on its unit into coin drops. SetOneCoinHurt sizes a coin pool from the unit's max
 * health and subscribes OnHurtFunc to the hurt component. Each later hit spawns one coin group for
 * every full step of health lost, and whatever remains is dropped on death. SetOneCoinHurt must
 * run before any damage, because it sets the health reference and the counters that the handler
 * reads.
 */
using UnityEngine;

namespace Rebellion
{
    public class CoinThiefCmp : MonoBehaviour
    {
        HurtBaseCmp onHurt;
        Health2 health;
        int coins = 0;
        int currentCoins = 0;
        int countCoinGroups;

        private void Start()
        {
        }

        Vector3 offset = new Vector3(0, 0, 60f);
        int singleCoinHurt = 15;
        public void SetOneCoinHurt(int coinHurt)
        {
            singleCoinHurt = coinHurt;
            if (onHurt == null)
            {
                onHurt = GetComponent<HurtBaseCmp>();
            }

            if (onHurt != null)
            {
                onHurt.AfterDamage += OnHurtFunc;
            }
            var uc = GetComponent<UnitController>();
            health = uc.Data.FindComponent<Health2>();
            coins = health.Max;
            // For example, max 150 at 75 per group gives ceil(2.0) = 2 groups, and max 250 at 84
            // gives ceil(2.98) = 3.
            countCoinGroups = Mathf.CeilToInt((float)coins / coinHurt);

            currentCoins = countCoinGroups;
        }

        private void OnHurtFunc(Unit2 hurt, DamageInfo args)
        {
            if (health.Current <= 0)
            {
                if (countCoinGroups > 0)
                {
                    MapSystem.Instance2.DropItemManager.SpawnCoins(transform.position, countCoinGroups, null, offset, 3f);
                }
            }
            else
            {
                // Integer division counts only completed steps: with max 250, a step of 84 and
                // current health 100, the loss of 150 gives 1.
                int hurtGroups = (coins - health.Current) / singleCoinHurt;
                int lastCoinGroups = currentCoins - hurtGroups;
                // changed is the number of groups owed beyond those already dropped; reducing
                // countCoinGroups keeps later hits from dropping them again.
                int changed = countCoinGroups - lastCoinGroups;
                if (changed <= 0) return;
                countCoinGroups -= changed;
                MapSystem.Instance2.DropItemManager.SpawnCoins(transform.position, changed, null, offset, 3f);

            }
        }
    }
}
