/*
 * Sends a named event, with up to three optional arguments, to one behavior tree and succeeds on
 * its first update. OnStart chooses that tree from the target or default object. If there is one
 * tree it takes that one. If there are several it takes the first whose group matches, falling
 * back to the first. OnUpdate passes as many arguments as appear before the first missing one.
 */
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Sends an event to the behavior tree, returns success after sending the event.")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=121")]
    [TaskIcon("{SkinColor}SendEventIcon.png")]
    public class SendEventTask : Action
    {
        [Tooltip("The GameObject of the behavior tree that should have the event sent to it. If null use the current behavior")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The event to send")]
        public SharedString EventName;
        [Tooltip("The group of the behavior tree that the event should be sent to")]
        public SharedInt EventGroup;
        [Tooltip("Optionally specify a first argument to send")]
        [SharedRequired]
        public SharedVariable Argument1;
        [Tooltip("Optionally specify a second argument to send")]
        [SharedRequired]
        public SharedVariable Argument2;
        [Tooltip("Optionally specify a third argument to send")]
        [SharedRequired]
        public SharedVariable Argument3;

        /// <summary>
        /// Chosen in OnStart and kept on the task between runs. OnStart doesn't clear it.
        /// </summary>
        private BehaviorTree behavior;

        public override void OnStart()
        {
            // The default game object should be used if the target game object is null.
            var behaviors = GetDefaultGameObject(TargetGameObject.Value).GetComponents<BehaviorTree>();
            // If the object has no BehaviorTree components, neither branch runs and behavior keeps
            // whatever value it already had.
            if (behaviors.Length == 1) {
                behavior = behaviors[0];
            } else if (behaviors.Length > 1) {
                for (int i = 0; i < behaviors.Length; ++i) {
                    if (behaviors[i].Group == EventGroup.Value) {
                        behavior = behaviors[i];
                        break;
                    }
                }
                // This fallback only applies while behavior is still null.
                if (behavior == null) {
                    behavior = behaviors[0];
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            // Arguments are positional, so the first null or None argument ends the list. If
            // Argument2 is None, only Argument1 is sent, even when Argument3 is set.
            if (Argument1 == null || Argument1.IsNone) {
                behavior.SendEvent(EventName.Value);
            } else if (Argument2 == null || Argument2.IsNone) {
                behavior.SendEvent(EventName.Value, Argument1.GetValue());
            } else if (Argument3 == null || Argument3.IsNone) {
                behavior.SendEvent(EventName.Value, Argument1.GetValue(), Argument2.GetValue());
            } else {
                behavior.SendEvent(EventName.Value, Argument1.GetValue(), Argument2.GetValue(), Argument3.GetValue());
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Nulling the target makes GetDefaultGameObject choose the object. EventGroup and the
            // arguments are left as they are.
            TargetGameObject = null;
            EventName = SharedString.FromString("");
        }
    }
}
