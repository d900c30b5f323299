/*
 * Behavior tree condition that succeeds when two SharedGameObjectList values hold the same items
 * in the same order. It first settles the cases where a list is null, then compares counts, then
 * compares items by index.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	[TaskCategory("Basic/SharedVariable")]
	public class SharedGameObjectListEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedGameObjectList FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedGameObjectList SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Every null combination is decided here: null against null succeeds, and null against
			// a list fails in either order. The code below can therefore index both lists.
			if (FirstVariable.Value == null && SecondVariable.Value != null) {
				return TaskStatus.Failure;
			} else if (FirstVariable.Value == null && SecondVariable.Value == null) {
				return TaskStatus.Success;
			} else if (SecondVariable.Value == null) {
				return TaskStatus.Failure;
			}

			// A count mismatch fails before the loop, which also keeps the index within range in
			// the second list.
			if (FirstVariable.Value.Count != SecondVariable.Value.Count) {
				return TaskStatus.Failure;
			}
			// Compares items pairwise in order, so [A,B] against [B,A] fails at index 0. Two empty
			// lists skip the loop and succeed.
			for (int i = 0; i < FirstVariable.Value.Count; ++i) {
				if (FirstVariable.Value[i] != SecondVariable.Value[i]) {
					return TaskStatus.Failure;
				}
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			FirstVariable = null;
			SecondVariable = null;
		}
	}
}
