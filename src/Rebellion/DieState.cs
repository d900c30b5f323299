/*
 * Kills a unit once. CanEnter refuses when the state machine is already in Die. Otherwise it keeps
 * the hit info and killer from a KnockbackEventData, or nulls for any other event data. Enter
 * stops movement and passes the killing bullet and the killer to the DeathComponent.
 */
using Promises;
using UnityEngine;

namespace Rebellion
{
    public class DieState : State
    {
        DamageInfo m_pKillerBullet;
        Unit2 m_Killer;
        Unit2 mUnit;
        StateMachineCmp mSmif;
        public DieState(Unit2 unit)
        {
            stateId = UnitState.Die;
            mUnit = unit;
            mSmif = unit.GetSceneComponent<StateMachineCmp>();
        }
        public override bool CanEnter(State state, StateEvent2 evt, EventData dt)
        {
            var canDie = true;
            if (mSmif.IsFSMState(UnitState.Die))
            {
                canDie = false;
            }

            if( canDie ) {
                var pd        = dt as KnockbackEventData;
                // A null or non-knockback event still allows death, just with no bullet or killer
                // recorded.
                m_pKillerBullet  = pd == null ? null : pd.HitInfo;
                m_Killer         = pd == null ? null : pd.Target;
            }

            return canDie;
        }



        public override void Enter()
        {
            var move = mUnit.GetSceneComponent<MovementCmp>();
            move.StopMove();

            var bulletData = m_pKillerBullet == null ? null : m_pKillerBullet.Bullet;
            var die = mUnit.GetSceneComponent<DeathComponent>();
            die.Die(bulletData, m_Killer, true);
        }
    }
}
