/*
 * Idle state registered under NormalState; it keeps the unit it is attached to and does nothing on
 * activation, deactivation or update.
 */
namespace Rebellion.Battle
{
	public class IdleState : StateHandler
	{
		public IdleState()
		{
			Initialize();
		}

		private void Initialize()
		{
			HandledState = StateId.NormalState;
		}

		public override void Attach(Building unit)
		{
			Unit = unit;
		}

		public override void Activate(Fixed duration)
		{
		}

		public override void Deactivate()
		{
			
		}

		public override void Update()
		{
		}
	}
}
