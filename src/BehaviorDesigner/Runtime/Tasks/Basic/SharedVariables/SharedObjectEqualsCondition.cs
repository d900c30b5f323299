/*
 * Behavior tree condition that succeeds when two SharedObject values are equal. It handles a null
 * first value before calling Equals.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	[TaskCategory("Basic/SharedVariable")]
	public class SharedObjectEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedObject FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedObject SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Calling Equals on a null first value would be impossible, so the null cases are
			// decided here. Null against non-null fails, and null against null succeeds.
			if (FirstVariable.Value == null && SecondVariable.Value != null) {
				return TaskStatus.Failure;
			} else if (FirstVariable.Value == null && SecondVariable.Value == null) {
				return TaskStatus.Success;
			}
			
			// Only a non-null first value reaches this point. Equals with a null second value
			// returns false, which fails.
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
