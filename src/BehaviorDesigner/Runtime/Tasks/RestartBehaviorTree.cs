/*
 * An action that restarts a Behavior component by disabling and re-enabling it. OnAwake resolves
 * the target from TargetGameObject and Group and caches it once. OnUpdate acts on that cached
 * target, and OnReset clears it.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskIcon("{SkinColor}RestartBehaviorTreeIcon.png")]
    [TaskDescription("Restarts a behavior tree, returns success after it has been restarted.")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=66")]
    public class RestartBehaviorTree : Action
    {
        [Tooltip("The GameObject of the behavior tree that should be restarted. If null use the current behavior")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The group of the behavior tree that should be restarted")]
        public SharedInt Group;

        /// <summary>
        /// Cached by OnAwake; it stays null when the target object has no Behavior components.
        /// </summary>
        private Behavior behavior;

        public override void OnAwake()
        {
            var behaviors = GetDefaultGameObject(TargetGameObject.Value).GetComponents<Behavior>();
            // When there is only one Behavior, it is used whatever its Group.
            if (behaviors.Length == 1)
            {
                behavior = behaviors[0];
            }
            else if (behaviors.Length > 1)
            {
                // The first match wins. With groups 0, 2, 2 and Group 2, index 1 is picked; with
                // Group 5 nothing matches and index 0 is used.
                for (int i = 0; i < behaviors.Length; ++i)
                {
                    if (behaviors[i].Group == Group.Value)
                    {
                        behavior = behaviors[i];
                        break;
                    }
                }
                // None of the behaviors have the specified group. Use the first behavior.
                if (behavior == null)
                {
                    behavior = behaviors[0];
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            // With no Behavior found during OnAwake, every update fails.
            if (behavior == null)
            {
                return TaskStatus.Failure;
            }

            // Disabling and then enabling, in this order, is the restart; Success follows at once,
            // without waiting on the restarted tree.
            behavior.DisableBehavior();
            behavior.EnableBehavior();

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Only the cached target is cleared; TargetGameObject and Group keep their values.
            behavior = null;
        }
    }
}
