/*
 * Turns on a behavior tree found on the target or default object and can wait for it to finish.
 * OnStart chooses the tree the same way the other event and stop tasks do. It can copy the owner's
 * shared variables into that tree by name, enables it, and, when waiting, subscribes to its end
 * event. OnUpdate fails if no tree was found, stays Running until the end event sets
 * behaviorEnded, and otherwise succeeds. OnEnd removes the subscription.
 */
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Start a new behavior tree and return success after it has been started.")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=20")]
    [TaskIcon("{SkinColor}StartBehaviorTreeIcon.png")]
    public class StartBehaviorTreeTask : Action
    {
        [Tooltip("The GameObject of the behavior tree that should be started. If null use the current behavior")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The group of the behavior tree that should be started")]
        public SharedInt BehaviorGroup;
        [Tooltip("Should this task wait for the behavior tree to complete?")]
        public SharedBool WaitForCompletion = SharedBool.FromBool(false);
        [Tooltip("Should the variables be synchronized?")]
        public SharedBool SyncVariables;

        /// <summary>
        /// Set only by the end-event handler, and cleared each time OnStart subscribes.
        /// </summary>
        private bool behaviorEnded;
        private Behavior behavior; 

        public override void OnStart()
        {
            // The default game object should be used if the target game object is null.
            var behaviors = GetDefaultGameObject(TargetGameObject.Value).GetComponents<Behavior>();
            if (behaviors.Length == 1) {
                behavior = behaviors[0];
            } else if (behaviors.Length > 1) {
                for (int i = 0; i < behaviors.Length; ++i) {
                    if (behaviors[i].Group == BehaviorGroup.Value) {
                        behavior = behaviors[i];
                        break;
                    }
                }
                if (behavior == null) {
                    behavior = behaviors[0];
                }
            }
            if (behavior != null) {
                // Optionally synchronize the variables before the behavior tree is restarted.
                var sharedVariables = Owner.GetAllVariables();
                // Each owner variable goes to SetVariable under its own name. Nothing is copied
                // when SyncVariables is false or the owner returns no list.
                if (sharedVariables != null && SyncVariables.Value) {
                    for (int i = 0; i < sharedVariables.Count; ++i) {
                        behavior.SetVariable(sharedVariables[i].Name, sharedVariables[i]);
                    }     
                }

                behavior.EnableBehavior();
                if (WaitForCompletion.Value) {
                    // Clearing the flag here keeps an earlier run's end event from finishing this
                    // run at once.
                    behaviorEnded = false;
                    behavior.OnBehaviorEnd += OnBehaviorEnd;
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (behavior == null) {
                return TaskStatus.Failure;
            }
            // Without waiting, this succeeds on the first update, while the started tree may still
            // be running.
            if (WaitForCompletion.Value && !behaviorEnded) {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }

        private void OnBehaviorEnd()
        {
            behaviorEnded = true;
        }

        public override void OnEnd()
        {
            // This checks WaitForCompletion again instead of remembering whether OnStart
            // subscribed. If the value changed while running, the handler may stay attached.
            // Removing a handler that was never added does nothing.
            if (behavior != null && WaitForCompletion.Value) {
                behavior.OnBehaviorEnd -= OnBehaviorEnd;
            }
        }

        public override void OnReset()
        {
            TargetGameObject = null;
            BehaviorGroup = SharedInt.FromInt(0);
            WaitForCompletion = SharedBool.FromBool(false);
            SyncVariables = SharedBool.FromBool(false);
        }
    }
}
