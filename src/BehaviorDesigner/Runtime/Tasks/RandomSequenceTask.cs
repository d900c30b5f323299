/*
 * Runs the child tasks in a shuffled order and stops at the first child that fails. OnAwake
 * records each child's index once, and every start or conditional abort shuffles those indices
 * onto a stack. CurrentChildIndex reads the top of the stack. OnChildExecuted pops it and stores
 * the child's status. CanExecute keeps the loop going while indices remain and no child has
 * failed, and OnEnd empties the stack for the next run.
 */
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskDescription("Similar to the sequence task, the random sequence task will return success as soon as every child task returns success.  The difference is that the random sequence class will run its children in a random order. The sequence task is deterministic in that it will always run the tasks from left to right within the tree. The random sequence task shuffles the child tasks up and then begins execution in a random order. Other than that the random sequence class is the same as the sequence class. It will stop running tasks as soon as a single task ends in failure. On a task failure it will stop executing all of the child tasks and return failure. If no child returns failure then it will return success.")]
    [TaskIcon("{SkinColor}RandomSequenceIcon.png")]
    [HelpURL("http://www.opsive.com/assets/BehaviorDesigner/documentation.php?id=31")]
    public class RandomSequenceTask : Composite
    {
        [Tooltip("Seed the random number generator to make things easier to debug")]
        public int RandomSeed;
        [Tooltip("Do we want to use the seed?")]
        public bool UseSeed;

        private List<int> indexList = new List<int>();
        private Stack<int> indexStack = new Stack<int>();
        private TaskStatus executionStatus = TaskStatus.Inactive;

        public override void OnAwake()
        {
            // InitState reseeds the shared UnityEngine.Random generator, so every other caller of
            // it in the game is affected too.
            if (UseSeed) {
                UnityEngine.Random.InitState(RandomSeed);
            }

            // Clearing first means a second awake rebuilds the list as 0..n-1 instead of appending
            // duplicate indices.
            indexList.Clear();
            for (int i = 0; i < children.Count; ++i) {
                indexList.Add(i);
            }
        }

        public override void OnStart()
        {
            Randomize();
        }

        public override int CurrentChildIndex()
        {
            return indexStack.Peek();
        }

        public override bool CanExecute()
        {
            // This is false once every index has been popped or the last child failed. With zero
            // children the stack starts empty, so no child runs.
            return indexStack.Count > 0 && !(executionStatus == TaskStatus.Failure);
        }

        public override void OnChildExecuted(TaskStatus childStatus)
        {
            // The guard keeps Pop from throwing on an empty stack.
            if (indexStack.Count > 0) {
                indexStack.Pop();
            }
            //A child has executed. Store the result so the sequence can bail out early if a failure occurs. 
            executionStatus = childStatus;
        }

        /// <summary>
        /// Used for conditional aborts.
        /// </summary>
        /// <param name="childIndex">The index that should be executed.</param>
        public override void OnConditionalAbort(int childIndex)
        {
            // Randomize pushes without clearing, so the old indices must go first or the stack
            // would hold two shuffles.
            indexStack.Clear();
            executionStatus = TaskStatus.Inactive;

            Randomize();
        }

        public override void OnEnd()
        {
            executionStatus = TaskStatus.Inactive;
            indexStack.Clear();
        }

        public override void OnReset()
        {
            RandomSeed = 0;
            UseSeed = false;
        }

        /// <summary>
        /// Shuffle the child list up and put it on the stack for execution.
        /// </summary>
        private void Randomize()
        {
            // Each pass takes a random pick from the first i slots, pushes it, and swaps it into
            // slot i-1 so it can't be picked again. Range's upper bound is exclusive. For example,
            // list [0,1,2] with picks 1, 0, 0 pushes 1, 0, 2, so the children run as 2, 0, 1. The
            // list stays permuted and becomes the start of the next shuffle.
            for (int i = indexList.Count; i > 0; --i) {
                int randomIndex = UnityEngine.Random.Range(0, i);
                int value = indexList[randomIndex];
                indexStack.Push(value);
                indexList[randomIndex] = indexList[i - 1];
                indexList[i-1] = value;
            }
        }
    }
}
