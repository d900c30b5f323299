/*
 * Cooldown state: locks the unit, then schedules a return to the state it came from once the given
 * duration has passed; deactivating unlocks it.
 */
using UnityEngine;

namespace Rebellion.Battle
{
	public class CoolingState2 : StateHandler
	{
		
		public CoolingState2()
		{
			Initialize();
		}

		private void Initialize()
		{
			HandledState = StateId.CoolingState;
		}

		public override void Attach(Building unit)
		{
			Unit = unit;
		}

		public override void Activate(Fixed duration)
		{
			Unit.IsLocked = true;
			Fixed a = duration;
			// The "ChangePrevState" tag here is the same one Deactivate passes to PushPhase.
			Unit.ScheduleAction(a, RestorePreviousState, "ChangePrevState");
		}

		public override void Deactivate()
		{
			Unit.IsLocked = false;
			Unit.PushPhase("ChangePrevState");
		}

		public override void Update()
		{
		}

		private void RestorePreviousState()
		{
			// CurrentState holds the state that was active before cooling; a return to NormalState
			// is skipped, and OnTick runs before the change.
			if (CurrentState != StateId.NormalState)
			{
				Unit.OnTick();
				Unit.ChangeState(CurrentState);
			}
		}
	}
}
