/*
 * Behavior tree condition that succeeds when two SharedVector2 values are equal and fails
 * otherwise.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedVector2EqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedVector2 FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedVector2 SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Vector2.Equals compares x and y exactly, unlike Unity's == operator, which allows a
			// small tolerance. (1,2) against (1,2.000001) fails.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to zero, so an unconfigured condition succeeds.
			FirstVariable = SharedVector2.FromVector2(Vector2.zero);
			SecondVariable = SharedVector2.FromVector2(Vector2.zero);
		}
	}
}
