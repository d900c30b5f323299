/*
 * Finds a target for a unit by asking the sibling SearchTarget for the nearest matching unit at a
 * fixed interval. The result is kept as the current target, and FindTargetEvent and
 * LoseTargetEvent are raised as it changes. While a target is held, this component subscribes to
 * that target's DeathComponent.Died so that a death clears it. The paths that drop a target also
 * unsubscribe. OnDead stops searching until Init resets the state, and OnDestroyed drops the
 * current subscription.
 */
using System;
using UnityEngine;
using Rebellion.Abilities;

namespace Rebellion
{
    [RequireComponent(typeof(SearchTarget))]
    [DisallowMultipleComponent]
    public sealed class AimTargetCmp : UnitComponent, IInitializable, IBulletEvents, IDestroyListener
    {
        /// <summary>
        /// Measured in seconds. A search runs once the accumulated time is strictly greater than
        /// this value.
        /// </summary>
        public float SearchInterval = 0.1f;

        public TargetFilter TargetFilter = TargetFilter.AllEnemies;

        public bool SearchEnabled = true;

        public Action<Unit2> FindTargetEvent;

        public Action<Unit2> LoseTargetEvent;

        /// <summary>
        /// When true, the current target is passed to SearchNereastTarget; when false, null is
        /// passed.
        /// </summary>
        public bool LockOnTarget;

        private float searchTimer;

        private SearchTarget searchTarget;

        private Unit2 currentTarget;

        private bool isDead;

        public Unit2 CurrentTarget
        {
            get
            {
                return currentTarget;
            }
            set
            {
                // Assigning the same unit raises no events.
                if (currentTarget == value) return;

                if (currentTarget != null)
                {
                    DeathComponent deathCmp = currentTarget.GetSceneComponent<DeathComponent>();
                    if (deathCmp)
                    {
                        deathCmp.Died -= OnTargetDied;
                    }

                    // The old target's lose event fires before the new target's find event.
                    RaiseLoseTarget(currentTarget);
                }

                if (value != null)
                {
                    DeathComponent deathCmp = value.GetSceneComponent<DeathComponent>();
                    if (deathCmp)
                    {
                        deathCmp.Died += OnTargetDied;
                    }

                    RaiseFindTarget(value);
                }

                // The field is assigned last, so handlers of both events still see the previous
                // target in currentTarget.
                currentTarget = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            searchTarget = GetComponent<SearchTarget>();
        }

        public void SetSearchRadius(float radius)
        {
            searchTarget.Radius = radius;
        }

        public void SetHawkEye(bool throughWall)
        {
            searchTarget.ThroughWall = throughWall;
        }

        private void Update()
        {
            if (!SearchEnabled || isDead) return;
            searchTimer += Time.deltaTime;
            // With the default 0.1 and frames of about 0.0167 seconds, a search runs on roughly
            // the seventh frame.
            if (searchTimer > SearchInterval)
            {
                Unit2 unitData = searchTarget.SearchNereastTarget(TargetFilter, LockOnTarget ? currentTarget : null);
                // A result is accepted only when its IsActive is false. Any other result is
                // handled like finding nothing.
                if (unitData != null && !unitData.IsActive)
                {
                    if (unitData == currentTarget)
                    {
                        // The timer is not reset here, so the search repeats on the next frame.
                        return;
                    }

                    if (currentTarget != null)
                    {
                        DeathComponent deathCmp = currentTarget.GetSceneComponent<DeathComponent>();
                        if (deathCmp)
                        {
                            deathCmp.Died -= OnTargetDied;
                        }
                    }
                    // Switching here writes the field directly: only FindTargetEvent is raised for
                    // the new unit, and no LoseTargetEvent for the old one.
                    currentTarget = unitData;
                    DeathComponent component = currentTarget.GetSceneComponent<DeathComponent>();

                    if (component)
                    {
                        component.Died += OnTargetDied;
                    }
                    searchTimer = 0f;
                    RaiseFindTarget(unitData);
                    return;
                }
                // Nothing acceptable was found. The timer keeps running unreset, so the next frame
                // searches again.
                if (currentTarget != null)
                {
                    RaiseLoseTarget(currentTarget);
                    DeathComponent component = currentTarget.GetSceneComponent<DeathComponent>();
                    if (component)
                    {
                        component.Died -= OnTargetDied;
                    }
                    currentTarget = null;
                }
            }
        }

        private void OnTargetDied(Unit2 target)
        {
            RaiseLoseTarget(target);
            // This handler was added through this DeathComponent, so it is expected to exist here.
            target.GetSceneComponent<DeathComponent>().Died -= OnTargetDied;
            currentTarget = null;
        }

        private void RaiseFindTarget(Unit2 target)
        {
            if (FindTargetEvent != null)
            {
                FindTargetEvent(target);
            }
        }

        private void RaiseLoseTarget(Unit2 target)
        {
            if (LoseTargetEvent != null)
            {
                LoseTargetEvent(target);
            }
        }

        public void OnDestroyed(Unit2 unit, bool immediate)
        {
            if (currentTarget != null)
            {
                DeathComponent deathCmp = currentTarget.GetSceneComponent<DeathComponent>();
                if (deathCmp)
                {
                    deathCmp.Died -= OnTargetDied;
                }
                currentTarget = null;
            }
        }

        public void OnDead(Unit2 unit, Unit2 killer)
        {
            isDead = true;
        }

        public void Init(Unit2 unit)
        {
            // Clearing isDead lets Update search again after a previous death.
            isDead = false;
            currentTarget = null;
            searchTimer = 0f;
        }
    }
}
