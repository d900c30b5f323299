/*
 * Base for unit states: subclasses set HandledState, bind a unit in Attach and override the hooks;
 * CurrentState holds the state that came before this one.
 */
namespace Rebellion.Battle
{
	public class StateHandler
	{
		protected Building Unit;
		protected StateId CurrentState;
		protected StateId HandledState;
		public virtual void Attach(Building unit)
		{
		}

		public virtual void Activate(Fixed duration)
		{
		}

		public virtual void Deactivate()
		{
		}

		public virtual void Update()
		{
		}

		public void SetState(StateId state)
		{
			CurrentState = state;
		}

		public StateId GetState()
		{
			return CurrentState;
		}
	}
}
