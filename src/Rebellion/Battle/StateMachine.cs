/*
 * Per-unit state machine that maps state ids to handlers. Changing state deactivates the old
 * handler, attaches the new one to the unit, passes it the previous state, and activates it with a
 * duration.
 */
using System.Collections.Generic;

namespace Rebellion.Battle
{
	public class StateMachine
	{
		private StateHandler currentHandler;
		private Building unit;
		private StateId currentState = StateId.NormalState;
		//속도를 위해 딕셔너리에 스테이트들을 가지고 있게 한다.
		private Dictionary<StateId, StateHandler> handlers = new Dictionary<StateId, StateHandler>();

		/// <summary>
		/// A second registration for the same id is ignored, and the first handler stays.
		/// </summary>
		public void Register(StateId state, StateHandler handler)
		{
			if (!handlers.ContainsKey(state))
			{
				handlers.Add(state, handler);
			}
		}

		public void Update()
		{
			if (currentHandler != null)
			{
				currentHandler.Update();
			}
		}

		public void ForceState(StateId state)
		{
			// ForceState and GetState go through currentHandler, so both need at least one
			// successful ChangeState first.
			currentHandler.SetState(state);
		}

		public StateId GetState()
		{
			return currentHandler.GetState();
		}

		public StateId GetCurrentState()
		{
			return currentState;
		}

		public void DeactivateCurrent()
		{
			if (currentHandler != null)
			{
				currentHandler.Deactivate();
			}
		}

		public void SetUnit(Building unit)
		{
			this.unit = unit;
		}

		public void ChangeState(StateId state, Fixed duration)
		{
			if (handlers.ContainsKey(state))
			{
				DeactivateCurrent();
				currentHandler = handlers[state];
				currentHandler.Attach(unit);
				// The handler receives the outgoing state before currentState moves on; e.g. going
				// from attack to cooling hands TowerAttackState to the cooling handler, which it
				// later restores.
				currentHandler.SetState(currentState);
				currentState = state;
				currentHandler.Activate(duration);
			}
			else
			{
				// An unknown id is only logged, and the current handler stays active.
				Logger.LogError("no such StateEnum regist:" + state);
			}
		}
	}
}
