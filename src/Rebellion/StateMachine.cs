/*
 * Runs a finite state machine for one unit. States are registered by id, each state maps event
 * kinds to target state ids, and HandleEvent switches to a target only after the target's CanEnter
 * approves. A global AnyState is checked first, so its transitions take priority over those of the
 * current state. Update has no effect until Start is called, and Shutdown cleans up every
 * registered state and lets Start run again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class StateMachine
    {
        private Unit2 m_owner;
        private bool m_doneStateInit = false;
        private Dictionary<UnitState, State> m_fsmStates;
        private State m_currState;
        private State m_preState;
        private State m_globalState;
        public State CurrentState { get { return m_currState; } }
        public State GlobalState { get { return m_globalState; } }

        /// <summary>
        /// The given state is held as the initial state and is not entered until Start.
        /// </summary>
        public StateMachine(State inState)
        {
            m_doneStateInit = false;
            m_preState = inState;
            m_globalState = new AnyState();
            m_fsmStates = new Dictionary<UnitState, State>(new StateTypeComparer());
        }
        public void Start()
        {
            if (!m_doneStateInit)
            {
                // m_preState is set only by the constructor, so a Start after Shutdown re-enters
                // the initial state rather than the last current one.
                m_currState = m_preState;
                m_currState.Enter();
                m_doneStateInit = true;
            }
        }
        public void Shutdown()
        {
            foreach (var pair in m_fsmStates)
            {
                pair.Value.Cleanup();
            }
            m_doneStateInit = false;
        }
        public State GetState(UnitState fsmStateID)
        {
            State result;
            if (m_fsmStates.TryGetValue(fsmStateID, out result))
            {
                return result;
            }
            return null;
        }

        public void AddState(State state)
        {
            // Dictionary.Add throws on a duplicate id, so each state id can be registered only
            // once.
            m_fsmStates.Add(state.Id, state);
        }

        public bool HandleEvent(StateEvent2 inEvent, EventData eventData)
        {
            // Example: if the global state maps an event to some state id, only that target is
            // tried; the current state's own mapping for the same event is never checked, even
            // when the target refuses.
            UnitState transitionState = m_globalState.GetTransition(inEvent);
            State requestState;
            if (transitionState != UnitState.NullState)
            {
                requestState = GetState(transitionState);
                if (requestState != null && requestState.CanEnter(m_currState, inEvent, eventData))
                {
                    // On this path the result of the current state's TryExit is ignored, so the
                    // state being left cannot veto a global transition.
                    m_currState.TryExit();
                    m_currState = requestState;
                    m_currState.Enter();
                    return true;
                }
                return false;
            }

            transitionState = m_currState.GetTransition(inEvent);
            if (transitionState == UnitState.NullState)
            {
                return false;
            }
            requestState = GetState(transitionState);
            if (requestState == null)
            {
                Debug.LogWarning("GetState is null:" + transitionState);
                return false;
            }

            if (requestState.CanEnter(m_currState, inEvent, eventData))
            {
                // On the normal path the current state can veto leaving, and it then stays
                // current.
                if (!m_currState.TryExit())
                {
                    return false;
                }
                m_currState = requestState;

                m_currState.Enter();
                return true;
            }

            return false;
        }

        public void Update()
        {
            if (m_doneStateInit)
            {
                m_currState.Update();
            }
        }

        public void CleanupCurrentState()
        {
            // Only a current state that is an AutoMoveState is cleaned up; any other state is left
            // untouched.
            if (m_currState != null && m_currState is AutoMoveState)
            {
                m_currState.Cleanup();
            }
        }
    }

    public class StateTypeComparer : IEqualityComparer<UnitState>
    {
        public bool Equals(UnitState firstValue, UnitState secondValue)
        {
            return firstValue == secondValue;
        }

        /// <summary>
        /// Equality and hashing both use the enum's underlying int value.
        /// </summary>
        public int GetHashCode(UnitState obj)
        {
            return (int)obj;
        }
    }

    internal class EventTypeComparer : IEqualityComparer<StateEvent2>
    {
        public bool Equals(StateEvent2 firstValue, StateEvent2 secondValue)
        {
            return firstValue == secondValue;
        }

        public int GetHashCode(StateEvent2 obj)
        {
            return (int)obj;
        }
    }

    public abstract class State
    {
        public UnitState Id { get { return stateId; } }
        protected UnitState stateId;

        /// <summary>
        /// Set true by Enter and false by the base TryExit; HurtState checks it in its asynchronous
        /// callback to know whether it is still active.
        /// </summary>
        protected bool isActive = false;

        private Dictionary<StateEvent2, UnitState> m_eventMap = new Dictionary<StateEvent2, UnitState>(new EventTypeComparer());

        /// <summary>
        /// Throws on a second mapping for the same event, so an existing mapping must be removed
        /// before its target can be changed.
        /// </summary>
        public void AddTransition(StateEvent2 inEvent, UnitState heroStateID)
        {
            m_eventMap.Add(inEvent, heroStateID);
        }
        public void RemoveTransition(StateEvent2 inEvent)
        {
            if (m_eventMap.ContainsKey(inEvent))
            {
                m_eventMap.Remove(inEvent);
            }
        }

        public UnitState GetTransition(StateEvent2 inEvent)
        {
            UnitState result = UnitState.NullState;
            m_eventMap.TryGetValue(inEvent, out result);
            return result;
        }

        public virtual bool CanEnter(State preState, StateEvent2 inEvent, EventData inEventData)
        {
            return true;
        }

        public virtual void Enter()
        {
            isActive = true;
        }
        public virtual bool TryExit()
        {
            isActive = false;

            return true;
        }

        public virtual void Cleanup() { }

        public virtual void Update() { }
    }
}
