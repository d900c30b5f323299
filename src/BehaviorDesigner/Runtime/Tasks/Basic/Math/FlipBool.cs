/*
 * Action that toggles a shared bool each time it runs and always succeeds; running it twice
 * restores the original value.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
    [TaskCategory("Basic/Math")]
    [TaskDescription("Flips the value of the bool.")]
    public class FlipBool : Action
    {
        [Tooltip("The bool to flip the value of")]
        public SharedBool TargetBool;

        public override TaskStatus OnUpdate()
        {
            TargetBool.Value = !TargetBool.Value;
            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            // Reset writes into the current shared variable rather than replacing it.
            TargetBool.Value = false;
        }
    }
}
