/*
 * Behavior tree condition that succeeds when two SharedObjectList values hold the same items in
 * the same order. It first resolves null lists, then compares counts, then compares items by
 * index.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedObjectListEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedObjectList FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedObjectList SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Every null combination is decided here: null against null succeeds, and null against
			// a list fails in either order. Both lists are non-null below.
			if (FirstVariable.Value == null && SecondVariable.Value != null) {
				return TaskStatus.Failure;
			} else if (FirstVariable.Value == null && SecondVariable.Value == null) {
				return TaskStatus.Success;
			} else if (SecondVariable.Value == null) {
				return TaskStatus.Failure;
			}

			// A count mismatch fails early, which also keeps indexing into the second list within
			// range.
			if (FirstVariable.Value.Count != SecondVariable.Value.Count) {
				return TaskStatus.Failure;
			}
			// Items are compared pairwise with != in index order, so [A,B] against [B,A] fails.
			// Two empty lists succeed.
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
