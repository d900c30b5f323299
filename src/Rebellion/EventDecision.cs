/*
 * Turns a named memory event into a one-shot condition. OnEnter subscribes OnEventReceived under
 * the event name read from JSON. The callback sets a flag only while the node is active. CanRun
 * returns that flag and clears it, so each event lets the node run once. Activation changes and
 * OnExit drop any pending event.
 */
using Geometry;
using System;
using UnityEngine;

namespace Rebellion
{
    public class EventDecision : BehaviourNode
    {
        private string eventName;
        private bool eventReceived;

        public override bool CanRun(AiAgent agent, float deltaTime)
        {
            bool stat = eventReceived;

            // The flag is cleared on every check, so a second call without a new event returns
            // false.
            ClearEvent();

            return stat;
        }

        public override void OnEnter(AiAgent agent)
        {
            agent.Memory.Subscribe(
                        eventName,
                        new SearchContextCallback(OnEventReceived));
        }

        public override void OnExit(AiAgent agent)
        {
            ClearEvent();

            agent.Memory.Subscribe(
                        eventName,
                        new SearchContextCallback(OnEventReceived));
        }

        public override void SetActive(AiAgent agent, bool active)
        {
            base.SetActive(agent, active);

            // Clearing on each activation change keeps an event caught under the previous state
            // from triggering the node.
            ClearEvent();
        }

        private void ClearEvent()
        {
            eventReceived = false;
        }

        public void OnEventReceived(AiAgent agent)
        {
            // Events that arrive while the node is inactive are ignored rather than stored for
            // later.
            if (!IsActive)
                return;

            eventReceived = true;
        }

        public override void LoadFromJson(LitJson.JsonData json)
        {
            base.LoadFromJson(json);

            LitJson.JsonData obj;
            json.TryGetValue("event", out obj);
            eventName = (string)obj;
        }
    }
}
