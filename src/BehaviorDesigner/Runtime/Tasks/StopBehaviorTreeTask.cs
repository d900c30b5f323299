/*
 * Pauses or disables a behavior found on the target or default object, then succeeds. OnStart
 * takes the only behavior, or among several the first whose group matches, falling back to the
 * first. OnUpdate fails when no behavior was chosen. Otherwise it calls DisableBehavior once with
 * the PauseOnly flag and returns Success on that same update.
 */
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Pause or disable a behavior tree and return success after it has been stopped.")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=21")]
    [TaskIcon("{SkinColor}StopBehaviorTreeIcon.png")]
    public class StopBehaviorTreeTask : Action
    {
        [Tooltip("The GameObject of the behavior tree that should be stopped. If null use the current behavior")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The group of the behavior tree that should be stopped")]
        public SharedInt BehaviorGroup;
        [Tooltip("Should the behavior be paused or completely disabled")]
        public SharedBool PauseOnly = SharedBool.FromBool(false);

        /// <summary>
        /// Not cleared in OnStart, so a behavior chosen earlier stays in place when the object has
        /// no Behavior components.
        /// </summary>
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
                // Fallback for several behaviors where none matches BehaviorGroup, provided
                // nothing was chosen yet.
                if (behavior == null) {
                    behavior = behaviors[0];
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (behavior == null) {
                return TaskStatus.Failure;
            }
            // PauseOnly is passed straight through, so DisableBehavior decides between pausing and
            // fully disabling.
            behavior.DisableBehavior(PauseOnly.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // These are the same defaults the field initializers and the start task use: default
            // object, group 0, full disable.
            TargetGameObject = null;
            BehaviorGroup = SharedInt.FromInt(0);
            PauseOnly = SharedBool.FromBool(false);
        }
    }
}
