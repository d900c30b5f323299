/*
 * Lets the trace run only when there is an aim target, that target's IsActive is false, and the
 * agent's MovementCmp reports it can move. Every other case returns false.
 */
using Geometry;

namespace  Rebellion
{
    public class TraceTargetXDecision : BehaviourNode
    {
        public override bool CanRun(AiAgent agent, float deltaTime)
        {
            var target = agent.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
            if (target != null && target.IsActive == false)
            {
                if (agent.Target.GetSceneComponent<MovementCmp>().CanMove() == false)
                    return false;
                
                return true;
            }

            return false;
        }
    }
}
