/*
 * Turns the target GameObject on or off according to a shared bool, and succeeds.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskDescription("Activates/Deactivates the GameObject. Returns Success.")]
    [TaskCategory("Basic/GameObject")]
    public class SetGameObjectActive : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [Tooltip("Active state of the GameObject")]
        public SharedBool IsActive;

        public override TaskStatus OnUpdate()
        {
            // SetActive changes only the object's own active flag. Its children stay inactive in
            // the hierarchy while the object is inactive, whatever their own flags are.
            GetDefaultGameObject(TargetObject.Value).SetActive(IsActive.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            IsActive = SharedBool.FromBool(false);
        }
    }
}
