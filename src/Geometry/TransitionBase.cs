/*
 * Base for plan transitions. Subclasses supply the target plan, a priority and an Evaluate test,
 * while the enter, exit and reset hooks do nothing unless overridden.
 */
using UnityEngine;
using Geometry;
namespace Geometry
{
    public abstract class TransitionBase
    {
        public abstract AiPlan NextState { get; }


        public virtual void OnEnter(AiAgent agent)
        {
        }
        public virtual void OnExit(AiAgent agent)
        {
        }
        public virtual void Reset(AiAgent agent)
        {
        }
        public abstract bool Evaluate(AiAgent agent, float deltaTime);
        public abstract int Priority { get; }

    }
}
