/*
 * An action that, in a single update, calls DoInterrupt on each listed InterruptibleTask and then
 * succeeds itself.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Perform the actual interruption. This will immediately stop the specified tasks from running and will return success or failure depending on the value of interrupt success.")]
    [TaskIcon("{SkinColor}PerformInterruptionIcon.png")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=17")]
    public class InterruptTasks : Action
    {
        [Tooltip("The list of tasks to interrupt. Can be any number of tasks")]
        public InterruptibleTask[] Tasks;
        [Tooltip("When we interrupt the task should we return a task status of success?")]
        public SharedBool InterruptSuccess;

        public override TaskStatus OnUpdate()
        {
            for (int i = 0; i < Tasks.Length; ++i)
            {
                // InterruptSuccess only picks the status handed to each interrupted task, here
                // Success when true and Failure when false.
                Tasks[i].DoInterrupt(InterruptSuccess.Value ? TaskStatus.Success : TaskStatus.Failure);
            }

            // This task itself always returns Success, whatever InterruptSuccess holds.
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Reset clears the targets and sets the flag to false, so interrupted tasks would then
            // receive Failure.
            Tasks = null;
            InterruptSuccess = SharedBool.FromBool(false);
        }
    }
}
