/*
 * Moves to a single fixed plan when its BehaviourNode decision allows it. Evaluate passes the
 * agent and delta time to the decision's CanRun, and Priority comes from the decision. Entering
 * and exiting the transition switches the decision active for the agent.
 */
using System;
using UnityEngine;
using Geometry;
namespace Geometry
{
    [Serializable]
    public class Transition : TransitionBase
    {
        public BehaviourNode decision;
        public AiPlan next;
        public override AiPlan NextState
        {
            get
            {
                return next;
            }
        }
        public override int Priority
        {
            get
            {
                return decision.Priority;
            }
        }
        public override bool Evaluate(AiAgent agent, float deltaTime)
        {
            return decision.CanRun(agent, deltaTime);
        }
        public override void OnEnter(AiAgent agent)
        {
            decision.SetActive(agent, true);
        }
        public override void OnExit(AiAgent agent)
        {
            decision.SetActive(agent, false);
        }
        /// <summary>
        /// Unlike OnExit, which only deactivates the decision, Reset forwards to the decision's own
        /// OnExit.
        /// </summary>
        public override void Reset(AiAgent agent)
        {
            decision.OnExit(agent);
        }
    }
}
