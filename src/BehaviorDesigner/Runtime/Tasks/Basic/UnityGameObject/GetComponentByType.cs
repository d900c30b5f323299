/*
 * Looks up a component on the target GameObject by its type name, given as a string, and stores
 * the result in FoundComponent.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskDescription("Returns the component of Type type if the game object has one attached, null if it doesn't. Returns Success.")]
    [TaskCategory("Basic/GameObject")]
    public class GetComponentByType : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [Tooltip("The type of component")]
        public SharedString ComponentType;
        [RequiredField]
        [Tooltip("The component")]
        public SharedObject FoundComponent;

        public override TaskStatus OnUpdate()
        {
            // The string overload of GetComponent returns null when no component with that type
            // name is attached. The task still returns Success in that case, so anything reading
            // FoundComponent has to handle null.
            FoundComponent.Value = GetDefaultGameObject(TargetObject.Value).GetComponent(ComponentType.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            ComponentType.Value = "";
            FoundComponent.Value = null;
        }
    }
}
