/*
 * Counts down a unit's lifetime in fixed physics steps and then expires it. StartLife restarts
 * LifeRoutine from zero; OnEnable calls it when AutoStart is set, and other code can call it too.
 * OnDestroyed, the destroy-listener hook, cancels the countdown. On expiry the routine invokes
 * OnExpire and notifies each UnitModifierCmp. If DieOnExpire is set, it sends Die to the state
 * machine, or calls DeathComponent.Die when there is no state machine, and it can also trigger the
 * cached explosion.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Manages unit'slife time.
    /// </summary>
    public sealed class LifeTimeCmp : MonoBehaviour, IDestroyListener
    {
        #region Fields
        public System.Action OnExpire;
        public bool AutoStart;
        public float Life;
        public bool DieOnExpire = true;
        public bool ExplosionOnDie = true;

        private float elapsedTime;
        public float ElapsedTime { get { return elapsedTime; } }

        private Coroutine lifeRoutine;
        private BulletExplosionCmp explosion;

        #endregion Fields

        #region Methods
        private void Awake()
        {
            explosion = GetComponent<BulletExplosionCmp>();
        }

        private void OnEnable()
        {
            if (AutoStart)
            {
                StartLife();
            }
        }

        public void StartLife()
        {
            // A coroutine cannot start on an inactive object, so the call is ignored; with
            // AutoStart set, OnEnable starts it later.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Stopping the running countdown keeps a restart from leaving two routines that both
            // add to elapsedTime.
            if (lifeRoutine != null)
            {
                StopCoroutine(lifeRoutine);
            }

            elapsedTime = 0;
            lifeRoutine = StartCoroutine(LifeRoutine());
        }

        public void OnDestroyed(Unit2 health, bool isKilled)
        {
            if (lifeRoutine != null)
            {
                StopCoroutine(lifeRoutine);
                lifeRoutine = null;
            }

            elapsedTime = 0;
        }

        private IEnumerator LifeRoutine()
        {
            // Each physics step adds fixedDeltaTime; with Life 1 and a fixedDeltaTime of 0.02,
            // expiry comes after 50 steps. A Life of 0 or less skips the loop and expires at once,
            // inside StartLife.
            while (elapsedTime < Life)
            {
                yield return new WaitForFixedUpdate(); //normally updating every physic, as so the time is not time.deltatime based but rather count based
                elapsedTime += Time.fixedDeltaTime;
            }

            if (OnExpire != null)
            {
                OnExpire();
            }

            UnitModifierCmp[] modifiers = GetComponents<UnitModifierCmp>();
            foreach (UnitModifierCmp modifier in modifiers)
            {
                modifier.OnBulletLifeTimeUp(modifier.Controller.Data);
            }

            // Cleared before dying, so if the death below raises OnDestroyed, it finds no routine
            // to stop.
            lifeRoutine = null;

            if (DieOnExpire)
            {
                StateMachineCmp stateMachine = GetComponent<StateMachineCmp>();
                if (stateMachine)
                {
                    stateMachine.HandleEvent(StateEvent2.Die, null);
                }
                else
                {
                    DeathComponent die = GetComponent<DeathComponent>();
                    if (die != null)
                    {
                        die.Die(null, null, true);
                    }
                }

                // The explosion happens only on a death from expiry, and only when Awake found a
                // BulletExplosionCmp.
                if (ExplosionOnDie && explosion)
                {
                    explosion.HitObject(transform.position);
                }
            }
        }
        #endregion
    }
}
