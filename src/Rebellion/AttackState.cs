/*
 * Runs a unit's attack as a state. CanEnter accepts only when an AttackCmp exists and reports it
 * can attack, and stores the event's Damage value as the weapon type. Enter stops non-hero units
 * and then starts an attack. Whether the attack promise succeeds or throws, FinishAttack is sent
 * to the state machine. mPAttack holds the promise until it settles, so TryExit can warn about
 * leaving mid-attack, though it still allows the exit.
 */
using System;
using Promises;
using UnityEngine;

namespace Rebellion
{
    public class AttackState : State
    {
        int mWeaponType;
        Unit2 mUnit;
        AttackCmp mAttackCmp;
        MovementCmp mMovementCmp;
        WeaponCmp mWeaponCmp;
        StateMachineCmp mSmif;
        IPromise<bool> mPAttack;
        public AttackState(Unit2 unit)
        {
            stateId = UnitState.Attack;
            mUnit = unit;
            mAttackCmp = unit.GetSceneComponent<AttackCmp>();
            mMovementCmp = unit.GetSceneComponent<MovementCmp>();
            mWeaponCmp = unit.GetSceneComponent<WeaponCmp>();
            mSmif = unit.GetSceneComponent<StateMachineCmp>();
        }

        public override bool CanEnter(State state, StateEvent2 evt, EventData dt)
        {
            var canAttack = mAttackCmp && mAttackCmp.CanAttack();
            if (canAttack)
            {
                var pd = dt as AttackEventData;
                // The event's Damage field carries the weapon type, and -1 selects the default
                // attack in Enter.
                mWeaponType = pd.Damage;
            }

            return canAttack;
        }

        public override void Enter()
        {
            if (mUnit.Kind != UnitKind2.Hero)
            {
                //先停止移动
                if (mMovementCmp)
                    mMovementCmp.StopMove();
            }

            var weapon = mWeaponCmp.GetWeapon(0);
            isActive = true;
            
            // A specific weapon type is used only when it is not -1 and weapon slot 0 holds a
            // weapon; otherwise the parameterless attack runs.
            if (mWeaponType != -1 && weapon != null)
            {
                mPAttack = mAttackCmp.InternalAttack(mWeaponType, true);
            }
            else
            {
                mPAttack = mAttackCmp.InternalAttack();
            }

            mPAttack.Then((b) => Attack_CompleteHandle(b)).Catch((e) => Attac_ExceptionEvent(e));
        }

        private void Attac_CompleteEvent(Unit2 unit)
        {
            mPAttack = null;
            // PlayAnim is false only for a hero whose movement state is Walk; every other case
            // asks the finish transition to play its animation.
            mSmif.HandleEvent(StateEvent2.FinishAttack, new PlayAnimData() { PlayAnim = !mSmif.IsMovementState(UnitState.Walk) || mUnit.Kind != UnitKind2.Hero });
        }

        public override bool TryExit()
        {
            if (mPAttack != null)
            {
                Debug.LogWarning("提前退出攻击！");
            }
            isActive = false;
            return true;
        }

        private void Attack_CompleteHandle(bool b)
        {
            Attac_CompleteEvent(mUnit);
        }

        private void Attac_ExceptionEvent(Exception ex)
        {
            Debug.LogWarning(ex.Message);
            Attac_CompleteEvent(mUnit);
        }
    }
}
