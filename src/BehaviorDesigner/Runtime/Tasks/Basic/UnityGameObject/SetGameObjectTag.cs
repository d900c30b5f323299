/*
 * Assigns a new tag to the target GameObject from a shared string, and succeeds.
 */
using System;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskCategory("Basic/GameObject")]
    [TaskDescription("Sets the GameObject tag. Returns Success.")]
    public class SetGameObjectTag : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [Tooltip("The GameObject tag")]
        public SharedString NewTag;

        public override TaskStatus OnUpdate()
        {
            // Unity accepts only tags defined in the project's tag settings, so NewTag has to name
            // one of them.
            GetDefaultGameObject(TargetObject.Value).tag = NewTag.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            NewTag = SharedString.FromString(string.Empty);
        }
    }
}
