/*
 * Base damage receiver for a unit. It decides whether a hit may land, adds elemental bonus damage,
 * and sends before-damage and after-damage notifications to C# event subscribers and to the unit's
 * modifier abilities. A subclass such as HurtHealthCmp overrides TakeDamage, calls
 * RaiseBeforeDamage and RaiseAfterDamage around its own handling, and calls the base TakeDamage to
 * fold in the poison and ice bonuses. The modifier component is looked up once in Awake and cached
 * with a presence flag.
 */
using System;
using Rebellion.Abilities;
using UnityEngine;
using Utils;

namespace Rebellion
{
    public abstract class HurtBaseCmp : UnitComponent
    {
        protected UnitModifierCmp modifier;
        /// <summary>
        /// Set once in Awake; the raise methods test this flag instead of touching the modifier
        /// reference.
        /// </summary>
        protected bool hasModifier;
        
        public event Action<Unit2, DamageInfo> BeforeDamage, AfterDamage;

        protected override void Awake()
        {
            base.Awake();
            modifier = GetComponent<UnitModifierCmp>();
            hasModifier = modifier != null;
        }

        protected virtual void OnDestroy()
        {
            // Dropping every handler means a destroyed component no longer calls, or holds on to,
            // its subscribers.
            AfterDamage = null;
            BeforeDamage = null;
        }

        /// <summary>
        /// Returns false as soon as any rule rejects the hit: blanket immunity, fire or poison
        /// immunity for that damage type, or trap immunity against a trap attacker.
        /// </summary>
        public virtual bool CanTakeDamage(Unit2 attacker, DamageInfo damageInfo)
        {
            if (controller.Unit.IsActive)
            {
                return false;
            }
            
            if (controller.Unit.HasStatus(UnitState2.DamageImmue))
            {
                return false;
            }
            
            if (damageInfo.DamageType == DamageKind.Fire &&
                controller.Unit.HasStatus(UnitState2.FireImmune))
            {
                return false;
            }
            
            if (damageInfo.DamageType == DamageKind.Poison &&
                controller.Unit.HasStatus(UnitState2.PoisonImmune))
            {
                return false;
            }
            
            if (attacker.Kind == UnitKind2.Trap &&
                controller.Unit.HasStatus(UnitState2.TrapImmune))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Applies no damage itself. It only enriches damageInfo with bonuses and always returns
        /// true.
        /// </summary>
        public virtual bool TakeDamage(Unit2 attacker, DamageInfo damageInfo)
        {
            float poisonBonus, iceBonus;
            CalculateElementalBonus(attacker, controller.Unit, damageInfo.BaseValue, out poisonBonus,
                out iceBonus);

            // Poison bonus is added only when the hit is not already poison damage. The ice bonus
            // has no such exclusion.
            if (poisonBonus > 0 && (damageInfo.DamageType & DamageKind.Poison) == 0)
            {
                damageInfo.DamageType |= DamageKind.PoisonAdd;
                damageInfo.BonusValue += poisonBonus;
            }

            if (iceBonus > 0)
            {
                damageInfo.DamageType |= DamageKind.IceAdd;
                damageInfo.BonusValue += iceBonus;
            }

            return true;
        }

        /// <summary>
        /// Subscribers run first, then each modifier ability gets TokenEcho with one pooled args
        /// object that returns to the pool after the loop.
        /// </summary>
        protected void RaiseBeforeDamage(Unit2 attacker, DamageInfo damageInfo)
        {
            BeforeDamage?.Invoke(attacker, damageInfo);
            if (hasModifier)
            {
                var args = ObjectPool<DamageEventArgs>.Get()
                    .Initialize(attacker, damageInfo);
                modifier.ForEach(ability =>
                {
                    ability.RaiseEvent(ModifierTokens.TokenEcho, args);
                });
                ObjectPool<DamageEventArgs>.Release(args);
            }
        }

        protected void RaiseAfterDamage(Unit2 attacker, DamageInfo damageInfo)
        {
            AfterDamage?.Invoke(attacker, damageInfo);
            // The attacker's AttackCmp, if present, is told about the damage it dealt before the
            // victim's abilities see TokenHotel.
            var attack = attacker.GetSceneComponent<AttackCmp>();
            if (attack)
            {
                attack.OnDealDamage(controller.Unit, damageInfo);
            }
            if (hasModifier)
            {
                var args = ObjectPool<DamageEventArgs>.Get()
                    .Initialize(attacker, damageInfo);
                modifier.ForEach(ability =>
                {
                    ability.RaiseEvent(ModifierTokens.TokenHotel, args);
                });
                ObjectPool<DamageEventArgs>.Release(args);
            }
        }

        /// <summary>
        /// The target's combined attributes select the bonuses. With the Poison attribute and a
        /// positive SecondaryStats.Bonus, the bonus is base × Bonus/100, so 200 × 25/100 = 50. Ice
        /// works the same way with ExtendedStats. Both stay 0 when the target has no modifier
        /// component.
        /// </summary>
        private static void CalculateElementalBonus(Unit2 attacker, Unit2 target, float baseDamage, out float poisonBonus, out float iceBonus)
        {
            poisonBonus = 0;
            iceBonus = 0;

            var targetModifier = target.GetSceneComponent<UnitModifierCmp>();
            if (targetModifier != null)
            {
                var attributes =  targetModifier.CombinedAttributes;
                if ((attributes & AbilityAttribute.Poison) != 0)
                {
                    var secondaryStats = attacker.FindComponent<SecondaryStats>();
                    if (secondaryStats != null && secondaryStats.Bonus > 0)
                    {
                        poisonBonus = baseDamage * (secondaryStats.Bonus / 100.0f);
                    }
                }

                if ((attributes & AbilityAttribute.Ice) != 0)
                {
                    var extendedStats = attacker.FindComponent<ExtendedStats>();
                    if (extendedStats != null && extendedStats.Level > 0)
                    {
                        iceBonus = baseDamage * (extendedStats.Bonus / 100.0f);
                    }
                }
            }
        }
    }
}
