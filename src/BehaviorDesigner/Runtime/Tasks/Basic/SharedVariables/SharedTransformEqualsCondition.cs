/*
 * Behavior tree condition that succeeds when two SharedTransform variables refer to the same
 * Transform. It settles null values before calling Equals.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedTransformEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedTransform FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedTransform SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// A null first value cannot receive an Equals call, so the null cases are decided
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
