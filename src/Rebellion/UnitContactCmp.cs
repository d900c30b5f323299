/*
 * Applies contact behaviour from a unit to other unit-tagged colliders according to the states on
 * its own controller. Trigger contact can knock back non-boss units, deal a fixed 50 damage with a
 * chance of a critical bonus to allowed enemy targets, raise a kill event when the target's health
 * drops to zero, and fire the contact-effect modifier event. Physical collisions only deal the
 * plain 50 damage. Both paths share recentlyHit, so a target damaged through either is skipped by
 * both for 0.5 seconds until ContactCooldown removes it.
 */
using System.Collections;
using System.Collections.Generic;
using Rebellion.Abilities;
using UnityEngine;
using Utils;


namespace Rebellion
{
    public sealed class UnitContactCmp : UnitComponent
    {
        /// <summary>
        /// Targets damaged in the last 0.5 seconds; membership blocks repeat damage from both
        /// trigger and collision contact.
        /// </summary>
        List<UnitController> recentlyHit = new List<UnitController>();

        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.CompareTag(Tags.UnitTag))
            {
                if (controller.HasState(UnitState2.KnockOffUnit))
                {
                    // Only colliders on a rigidbody are considered, since the UnitController is
                    // looked up on the rigidbody's object.
                    if (other.attachedRigidbody)
                    {
                        UnitController unit = other.attachedRigidbody.GetComponent<UnitController>();

                        if (unit && unit.Data.Kind != UnitKind2.Boss)
                        {
                            MovementCmp movement = unit.GetComponent<MovementCmp>();

                            if (movement)
                            {
                                Vector3 dirToMove = (unit.transform.position - transform.position).normalized;
                                int moveMode = 1;
                                movement.Knockback(dirToMove, moveMode, true);
                            }
                        }
                    }
                }

                if (controller.HasState(UnitState2.ContactDamage))
                {
                    if (other.attachedRigidbody)
                    {
                        UnitController target = other.attachedRigidbody.GetComponent<UnitController>();

                        if (target && !recentlyHit.Contains(target) && controller.Data.IsTargetAllowed(target.Data.Team, TargetTeam.Enemy))
                        {
                            // Added before damage is applied and removed by the coroutine, so
                            // overlapping contacts within the window deal damage once.
                            recentlyHit.Add(target);

                            StartCoroutine(ContactCooldown(0.5f, target));

                            ApplyContactEffect(target.Data);

                            WeaponCmp weapon = GetComponent<WeaponCmp>();

                            HurtHealthCmp health = target.GetComponent<HurtHealthCmp>();

                            if (health)
                            {
                                float damage = 50;
                                float criticalDamage = 0f;
                                DamageKind criticalDamageType = DamageKind.Normal;
                                CritStats critStats = controller.Data.FindComponent<CritStats>();

                                if (critStats != null)
                                {
                                    // Integer Random.Range excludes the upper bound, so the roll
                                    // is 1 to 100 and MultiplierBonus acts as a percent chance: 0
                                    // never crits, 100 or more always does.
                                    if (Random.Range(1, 101) <= critStats.MultiplierBonus)
                                    {
                                        criticalDamageType |= DamageKind.Critical;
                                        int multiplier = critStats.Multiplier;
                                        // Extra damage beyond the base: a Multiplier of 150 gives
                                        // 50 * (50 / 100f) = 25 critical damage; the 100f keeps
                                        // the division from truncating.
                                        criticalDamage = damage * ((multiplier - 100) / 100f);
                                    }
                                }

                                health.TakeDamage(controller.Data, new DamageInfo(damage, criticalDamage, true, criticalDamageType, true));

                                var targetHealth = target.Data.FindComponent<Health2>();

                                // Kill check reads the target's health after the hit; the event
                                // args carry this unit's own data and go back to the pool right
                                // after, so handlers must not keep them.
                                if (targetHealth != null && targetHealth.Current <= 0)
                                {
                                    UnitEventArgs args = ObjectPool<UnitEventArgs>.Rent().Initialize(controller.Data);
                                    controller.Modifier.ForEach(ability => ability.RaiseEvent(ModifierTokens.MarkerKilo, args));
                                    ObjectPool<UnitEventArgs>.Return(args);
                                }
                            }
                        }
                    }
                }

                // Runs independently of the damage block and ignores the cooldown, so with both
                // states set a target just damaged above receives the contact effect a second time
                // in this call.
                if (controller.HasState(UnitState2.ContactEffect))
                {
                    if (other.attachedRigidbody)
                    {
                        UnitController unit = other.attachedRigidbody.GetComponent<UnitController>();

                        if (unit && controller.Data.IsTargetAllowed(unit.Data.Team, TargetTeam.Enemy))
                        {
                            ApplyContactEffect(unit.Data);
                        }
                    }
                }
            }
        }

        void ApplyContactEffect(Unit2 target)
        {
            UnitModifierCmp modifiers = GetComponent<UnitModifierCmp>();
            // Args wrap the target unit and return to the pool once every modifier has handled the
            // event.
            UnitEventArgs args = ObjectPool<UnitEventArgs>.Rent().Initialize(target);

            modifiers.ForEach(ability => ability.RaiseEvent(ModifierTokens.TokenNovember, args));

            ObjectPool<UnitEventArgs>.Return(args);
        }


        void OnCollisionEnter2D(Collision2D collision)
        {
            Collider2D collider = collision.collider;

            // Collision contact only deals damage: no knockback, critical roll, kill event or
            // contact effect.
            if (collider.gameObject.CompareTag(Tags.UnitTag) && controller.HasState(UnitState2.ContactDamage))
            {
                if (collider.attachedRigidbody)
                {
                    UnitController target = collider.attachedRigidbody.GetComponent<UnitController>();

                    if (target && !recentlyHit.Contains(target) && controller.Data.IsTargetAllowed(target.Data.Team, TargetTeam.Enemy))
                    {
                        recentlyHit.Add(target);

                        StartCoroutine(ContactCooldown(0.5f, target));

                        WeaponCmp weapon = GetComponent<WeaponCmp>();

                        HurtHealthCmp health = target.GetComponent<HurtHealthCmp>();

                        if (health)
                        {
                            float damage = 50;

                            health.TakeDamage(controller.Data, new DamageInfo(damage, 0, true, DamageKind.Normal, true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both callers pass 0.5 seconds; once the wait ends the unit can be damaged again.
        /// </summary>
        IEnumerator ContactCooldown(float delay, UnitController unit)
        {
            yield return new WaitForSeconds(delay);

            recentlyHit.Remove(unit);
        }
    }
}
