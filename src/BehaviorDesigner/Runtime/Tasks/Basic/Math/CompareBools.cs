/*
 * Conditional task that succeeds only when two shared bools hold the same value and fails
 * otherwise, so true/true and false/false pass while true/false fails.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.Math
{
    [TaskCategory("Basic/Math")]
    [TaskDescription("Performs a comparison between two bools.")]
    public class CompareBools : Conditional
    {
        [Tooltip("The first bool")]
        public SharedBool FirstBool;
        [Tooltip("The second bool")]
        public SharedBool SecondBool;

        public override TaskStatus OnUpdate()
        {
            if (FirstBool.Value != SecondBool.Value) {
                return TaskStatus.Failure;
            }
            return TaskStatus.Success;
        }
        
        public override void OnReset()
        {
            // Unlike most tasks here, reset writes false into the existing shared variables
            // instead of replacing them.
            FirstBool.Value = false;
            SecondBool.Value = false;
        }
    }
}
