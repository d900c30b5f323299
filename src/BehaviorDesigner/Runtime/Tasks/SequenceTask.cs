namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("The sequence task is similar to an \"and\" operation. It will return failure as soon as one of its child tasks return failure. If a child task returns success then it will sequentially run the next task. If all child tasks return success then it will return success.")]
    [TaskIcon("{SkinColor}SequenceIcon.png")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=25")]
    public class SequenceTask : Composite
    {
        private int currentIndex = 0;
        private TaskStatus executionStatus = TaskStatus.Inactive;

        public override int CurrentChildIndex()
        {
            return currentIndex;
        }

        public override bool CanExecute()
        {
            // Each child runs at most once per start, and a failure ends the sequence even if
            // children remain.
            return currentIndex < children.Count && !(executionStatus == TaskStatus.Failure);
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            // Advanced on success and failure alike; CanExecute catches the failure.
            currentIndex++;
            //A child has executed. Store the result so the sequence can bail out early if a failure occurs. 
            executionStatus = childStatus;
        }

        /// <summary>
        /// Used for conditional aborts.
        /// </summary>
        /// <param name="childIndex">The index that should be executed.</param>
        public override void OnConditionalAbort(int childIndex)
        {
            // Resumes at the aborting child, rerunning it and the ones after it. Clearing the
            // stored status lets execution continue.
            currentIndex = childIndex;
            executionStatus = TaskStatus.Inactive;
        }

        public override void OnEnd()
        {
            executionStatus = TaskStatus.Inactive;
            // Reset so the next start begins at the first child.
            currentIndex = 0;
        }
    }
}
