/*
 * Tower attack state: on activation it fires one bullet at the soldier held as the tower's Parent,
 * then hands control to the cooling state.
 */
using UnityEngine;

namespace Rebellion.Battle
{
	public class AttackState : StateHandler
	{
		public AttackState()
		{
			Initialize();
		}

		private void Initialize()
		{
			HandledState = StateId.TowerAttackState;
		}

		public override void Attach(Building unit)
		{
			Unit = unit;
		}

		public override void Activate(Fixed duration)
		{
			Soldier2 c = Unit.Parent as Soldier2;
			if (c != null)
			{
				GameState.Level.FireBullet(Unit, c, Unit.DefaultPose, c.DefaultPose);
				// SellPrice is passed as the cooldown duration; if Parent is not a soldier,
				// nothing fires and no state change happens.
				Unit.ChangeState(StateId.CoolingState, Unit.SellPrice);
			}
		}

		public override void Deactivate()
		{
		}

		public override void Update()
		{
		}
	}
}
