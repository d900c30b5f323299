/*
 * Uses Unity's SendMessage to call a named method on the MonoBehaviours of the target GameObject,
 * passing at most one argument.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskDescription("Sends a message to the target GameObject. Returns Success.")]
    [TaskCategory("Basic/GameObject")]
    public class SendMessageToGameObject : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [Tooltip("The message to send")]
        public SharedString MessageName;
        [Tooltip("The value to send")]
        public SharedGenericVariable MessageValue;

        public override TaskStatus OnUpdate()
        {
            // A null MessageValue value selects the overload with no argument. Otherwise the
            // unwrapped value is passed as the single argument, and the receiving method has to
            // accept it. By default, SendMessage logs an error when no component has the method.
            if (MessageValue.Value != null) {
                GetDefaultGameObject(TargetObject.Value).SendMessage(MessageName.Value, MessageValue.Value.value.GetValue());
            } else {
                GetDefaultGameObject(TargetObject.Value).SendMessage(MessageName.Value);
            }
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            MessageName = SharedString.FromString("");
        }
    }
}
