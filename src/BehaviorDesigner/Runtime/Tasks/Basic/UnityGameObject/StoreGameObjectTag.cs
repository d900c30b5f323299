/*
 * Reads the tag of the target GameObject into a shared string, and succeeds.
 */
using System;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskCategory("Basic/GameObject")]
    [TaskDescription("Stores the GameObject tag. Returns Success.")]
    public class StoreGameObjectTag : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [RequiredField]
        [Tooltip("Active state of the GameObject")]
        public SharedString Tag;

        public override TaskStatus OnUpdate()
        {
            // The target and its tag are read again on every run with nothing cached, so a tag
            // change is seen the next time the task runs.
            Tag.Value = GetDefaultGameObject(TargetObject.Value).tag;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            Tag = SharedString.FromString(string.Empty);
        }
    }
}
