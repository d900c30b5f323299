/*
 * On each update, sends a Wake event to the agent's state machine with animation turned on. When
 * the event signals completion, it calls the memory's OnWakeFinished callback.
 */
using System;
using Geometry;

namespace Rebellion
{
    public class WakeAction : AiAction
    {
        public override void Update(AiAgent agent, float deltaTime)
        {
            // The event is sent again on every Update while this action stays active.
            agent.Target.GetSceneComponent<StateMachineCmp>().HandleEvent(StateEvent2.Wake, new CallbackEventData()
            {
                PlayAnim = true,
                OnComplete = completed =>
                {
                    // The completed flag is not checked. The callback runs whatever its value.
                    if (agent.Memory.OnWakeFinished != null) 
                        agent.Memory.OnWakeFinished(agent);
                }
            });
        }
    }
}
