/*
 * Soldier base whose state machine holds only the idle state. Each update runs the current state
 * before the death check and the registry removal.
 */
using UnityEngine;

namespace Rebellion.Battle
{
	public class Soldier2 : Building
	{
		public Soldier2()
		{
			Initialize();
		}

		private void Initialize()
		{
			Kind = UnitKind.Soldier;
			stateMachine = new StateMachine();
			stateMachine.SetUnit(this);
			stateMachine.Register(StateId.NormalState, new IdleState());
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

		public override void OnTick()
		{
		}
	}
}
