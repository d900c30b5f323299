/*
 * Runs a timed state machine for AI agents. An AiAgent holds one current AiPlan and forwards each
 * Update to the plan's Tick, which ticks the plan's behaviours on every call. Once the plan's
 * Duration has passed since entry, Tick asks each transition whether to fire, and the
 * highest-priority transition that fires moves the agent to its NextState through ChangeState.
 * Each plan's Initialize must run before its transitions are evaluated.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Geometry
{
    public class AiPlan
    {
        public string Name;
        public float Duration;

        public AiAction[] Behaviours;
        public TransitionBase[] Transitions;

        /// <summary>
        /// Scratch buffer sized once by Initialize to the transition count, so each evaluation
        /// collects firing indices without allocating; it stays null until Initialize runs.
        /// </summary>
        private int[] candidateIndices;



        public void Initialize()
        {
            this.candidateIndices = new int[this.Transitions.Length];
        }

        public void Enter(AiAgent agent)
        {
            for (int i = 0; i < this.Behaviours.Length; i++)
            {
                this.Behaviours[i].SetActive(agent, true);
            }
            for (int i = 0; i < this.Transitions.Length; i++)
            {
                this.Transitions[i].OnEnter(agent);
            }
        }

        public void Exit(AiAgent agent)
        {
            for (int i = 0; i < this.Behaviours.Length; i++)
            {
                this.Behaviours[i].SetActive(agent, false);
            }
            for (int i = 0; i < this.Transitions.Length; i++)
            {
                this.Transitions[i].OnExit(agent);
            }
        }

        /// <summary>
        /// Behaviours tick before the clock advances, so on the first tick after entry JustEntered
        /// is still true. Example: with Duration 2 and entry at elapsed 3, transitions are first
        /// checked on the tick that brings elapsed to 5 or more, and then on every later tick.
        /// </summary>
        public void Tick(AiAgent agent, float deltaTime)
        {
            UpdateBehaviours(agent, deltaTime);
            if (agent.AdvanceTimer(deltaTime))
            {
                EvaluateTransitions(agent, deltaTime);
            }
        }
        private void UpdateBehaviours(AiAgent agent, float deltaTime)
        {
            for (int i = 0; i < this.Behaviours.Length; i++)
            {
                if (this.Behaviours[i].Active || agent.JustEntered)
                {
                    this.Behaviours[i].Tick(agent, deltaTime);
                }
            }
        }
        private void EvaluateTransitions(AiAgent agent, float deltaTime)
        {
            int best;

            int j = 0;

            for (int i = 0; i < this.Transitions.Length; i++)
            {
                if (this.Transitions[i].Evaluate(agent, deltaTime))
                {
                    this.candidateIndices[j++] = i;
                }
            }

            // With no firing transition the plan stays current. The strict greater-than keeps the
            // earliest listed transition among equal priorities; firing priorities 2, 5, 5 pick
            // the first 5.
            if (j > 0)
            {
                best = this.candidateIndices[0];
                for (int i = 1; i < j; i++)
                {
                    if (this.Transitions[this.candidateIndices[i]].Priority > this.Transitions[best].Priority)
                    {
                        best = this.candidateIndices[i];
                    }
                }
                agent.ChangeState(this.Transitions[best].NextState);
            }
        }
    }

    public class AiAgent
    {
        public Rebellion.AiBrain Brain;
        private AiPlan currentState;
        public float stateStartTime;
        public string Tag;
        private float elapsedTime;

        public AiPlan CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                // The setter skips Exit when no plan is current, so it can assign the first plan;
                // ChangeState always calls Exit and needs a current plan.
                if (currentState != null)
                {
                    ExitCurrentState();
                }
                currentState = value;
                EnterCurrentState();
            }
        }

        public Rebellion.Unit2 Target
        {
            get
            {
                return Brain.Unit;
            }
        }

        public List<Rebellion.Unit2> Targets
        {
            get
            {
                return Brain.Friends;
            }
        }

        public float ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
        }

        public bool JustEntered
        {
            get
            {
                // Exact float equality holds from entry, or from Reset, until AdvanceTimer adds a
                // nonzero delta.
                return stateStartTime == elapsedTime;
            }
        }


        /// <summary>
        /// Leaves the current plan in place without calling its Exit or Enter.
        /// </summary>
        public void Reset()
        {
            elapsedTime = 0.0f;
            stateStartTime = 0.0f;
            Memory = new AiMemory();
        }

        public void Update(float deltaTime)
        {
            currentState.Tick(this, deltaTime);
        }

        public void ChangeState(AiPlan state)
        {
            ExitCurrentState();
            currentState = state;
            EnterCurrentState();
        }

        public bool AdvanceTimer(float deltaTime)
        {
            elapsedTime += deltaTime;
            return elapsedTime >= (currentState.Duration + stateStartTime);
        }

        private void ExitCurrentState()
        {
            currentState.Exit(this);
        }
        private void EnterCurrentState()
        {
            currentState.Enter(this);
            stateStartTime = elapsedTime;
        }

        public AiMemory Memory = new AiMemory();


    }


}
