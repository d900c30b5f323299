/*
 * Behavior tree condition that succeeds when two SharedVector3 values are equal and fails
 * otherwise.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedVector3EqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedVector3 FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedVector3 SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Vector3.Equals compares x, y and z exactly, unlike Unity's == operator, which allows
			// a small tolerance. Positions that differ by a rounding error fail.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to zero, so an unconfigured condition succeeds.
			FirstVariable = SharedVector3.FromVector3(Vector3.zero);
			SecondVariable = SharedVector3.FromVector3(Vector3.zero);
		}
	}
}
