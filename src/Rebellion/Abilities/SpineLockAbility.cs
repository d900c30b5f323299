/*
 * Sets the caster's spine movement lock for Duration seconds, then restores the value it had
 * before. A pending coroutine marks an active lock, so repeated Execute calls restart the timer
 * but keep the first saved state.
 */
using System;
using System.Collections;
using Rebellion;
using KVLib;
using UnityEngine;

namespace Rebellion.Abilities
{
    public class SpineLockAbility : AbilityAction2
    {
        private bool previousLock;

        private bool lockOn;

        private Coroutine coroutine;

        private float duration = 1f;

        public SpineLockAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetFloat(config["Duration"], ref duration);
            lockOn = true;
            // Only a LockOn value of "false", in any letter case, turns the lock off. A missing
            // key or any other text keeps it true.
            if (config["LockOn"] != null && string.Equals(config["LockOn"].Value, "false", StringComparison.OrdinalIgnoreCase))
            {
                lockOn = false;
            }
        }

        public override void Execute(Unit2 caster = null)
        {
            Unit2 casterUnit = context.GetCasterUnit();
            ModelSpineCmp spine = casterUnit.GetSceneComponent<ModelSpineCmp>();
            // Example: the lock starts false and LockOn is true. Execute at 0 s saves false.
            // Execute at 0.5 s stops the pending coroutine and keeps the saved false. At 1.5 s the
            // lock returns to false.
            if (coroutine != null)
            {
                casterUnit.GetController().StopCoroutine(coroutine);
            }
            else
            {
                previousLock = spine.MovementLocked;
            }
            spine.MovementLocked = lockOn;
            // Clearing coroutine in the callback lets the next Execute read the lock afresh.
            coroutine = casterUnit.GetController().StartCoroutine(WaitAndInvoke(duration, () => { spine.MovementLocked = previousLock; coroutine = null; }));
        }

        private IEnumerator WaitAndInvoke(float seconds, Action callback)
        {
            yield return new WaitForSeconds(seconds);
            callback();
            yield break;
        }

        public override void Initialize()
        {
            if (coroutine != null)
            {
                Unit2 unit = context.GetCasterUnit();
                if (unit != null)
                {
                    unit.GetController().StopCoroutine(coroutine);
                }
                coroutine = null;
            }
        }
    }
}
