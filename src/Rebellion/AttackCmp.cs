/*
 * Forwards attack requests to the weapon component and relays hit and damage callbacks to the
 * unit's modifiers as events. Each callback borrows pooled DamageEventArgs, dispatches them to
 * every modifier, then releases them.
 */
using UnityEngine;
using Promises;
using Rebellion.Abilities;
using Utils;

namespace Rebellion
{
    public sealed class AttackCmp : UnitComponent
    {
        private WeaponCmp weaponCmp;
        private StateMachineCmp stateMachineCmp;
        private UnitModifierCmp unitModCmp;
        private bool flag;

        protected override void Awake()
        {
            base.Awake();
            weaponCmp = GetComponent<WeaponCmp>();
            stateMachineCmp = GetComponent<StateMachineCmp>();
            unitModCmp = GetComponent<UnitModifierCmp>();
            // Set once in Awake. When there is no modifier component, the three callbacks do
            // nothing.
            flag = unitModCmp != null;
        }

        public IPromise<bool> InternalAttack(int overrideAttackId, bool isCombo = true)
        {
            // The promise comes straight from the weapon, and isCombo defaults to true.
            return weaponCmp.Attack(overrideAttackId, isCombo);
        }

        public IPromise<bool> InternalAttack()
        {
            return weaponCmp.Attack();
        }

        public bool CanAttack()
        {
            // Attacking requires both the weapon's own readiness and the absence of the Stun
            // state.
            if (!weaponCmp.CanAttack())
                return false;
            if (controller.HasState(UnitState2.Stun))
                return false;
            return true;
        }

        public void OnAttackLanded(Unit2 hitData, DamageInfo damagePacket)
        {
            if (flag)
            {
                DamageEventArgs args = ObjectPool<DamageEventArgs>.Get().Initialize(hitData, damagePacket);

                // TokenCharlie, TokenDelta and TokenFoxtrot mark landing, after-landing and
                // damage-dealt, so modifiers can react at each point.
                unitModCmp.ForEach((mod) => mod.RaiseEvent(ModifierTokens.TokenCharlie, args));

                ObjectPool<DamageEventArgs>.Release(args);
            }
        }

        public void OnAttackLandedAfter(Unit2 hitData, DamageInfo damagePacket)
        {
            if (flag)
            {
                DamageEventArgs args = ObjectPool<DamageEventArgs>.Get().Initialize(hitData, damagePacket);

                unitModCmp.ForEach((mod) => mod.RaiseEvent(ModifierTokens.TokenDelta, args));

                ObjectPool<DamageEventArgs>.Release(args);
            }
        }

        public void OnDealDamage(Unit2 hitData, DamageInfo damagePacket)
        {
            if (flag)
            {
                DamageEventArgs args = ObjectPool<DamageEventArgs>.Get().Initialize(hitData, damagePacket);

                unitModCmp.ForEach((mod) => mod.RaiseEvent(ModifierTokens.TokenFoxtrot, args));

                ObjectPool<DamageEventArgs>.Release(args);
            }
        }
    }
}
