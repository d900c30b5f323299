/*
 * Tower base whose state machine holds the idle, stand, attack and cooling handlers. Each update
 * runs the current state, then the death and registry checks. OnTick sends the tower back to
 * standing once its targeted soldier, Parent, moves beyond attack range.
 */
using UnityEngine;

namespace Rebellion.Battle
{
	public class Tower2 : Building
	{
		public Tower2()
		{
			Initialize();
		}

		private void Initialize()
		{
			Kind = UnitKind.Tower;
			stateMachine = new StateMachine();
			stateMachine.SetUnit(this);
			stateMachine.Register(StateId.NormalState, new IdleState());
			stateMachine.Register(StateId.TowerAttackState, new AttackState());
			stateMachine.Register(StateId.TowerStandState, new StandState());
			stateMachine.Register(StateId.CoolingState, new CoolingState2());
		}

		public void ReturnToIdle()
		{
			ChangeState(StateId.NormalState);
		}

		public virtual void Update()
		{
			stateMachine.Update();
			DieIfDead();
			RemoveFromRegistry();
		}

		public override void SetPosition(Vector32 position)
		{
			DefaultPose = position;
		}

		private void CheckTargetOutOfRange()
		{
			// A distance equal to AttackRange still counts as in range; only a strictly greater
			// distance resets the tower.
			if (Parent != null && Fixed.GreaterThan(Vector32.Distance(DefaultPose, Parent.DefaultPose), AttackRange))
			{
				SetStateImmediate(StateId.TowerStandState);
			}
		}

		public override void OnTick()
		{
			CheckTargetOutOfRange();
		}
	}
}
