/*
 * Behavior tree condition that succeeds when two SharedGameObject variables refer to the same
 * object. It checks for null values before calling Equals.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	[TaskCategory("Basic/SharedVariable")]
	public class SharedGameObjectEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedGameObject FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedGameObject SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// A null first value cannot have Equals called on it, so the null cases are settled
			// here. Null against non-null fails, and null against null succeeds.
			if (FirstVariable.Value == null && SecondVariable.Value != null) {
				return TaskStatus.Failure;
			} else if (FirstVariable.Value == null && SecondVariable.Value == null) {
				return TaskStatus.Success;
			}

			// Only a non-null first value reaches this point. A null second value makes Equals
			// return false, which fails.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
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
