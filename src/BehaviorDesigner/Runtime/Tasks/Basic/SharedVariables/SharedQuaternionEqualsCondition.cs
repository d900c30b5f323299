/*
 * Behavior tree condition that succeeds when two SharedQuaternion values are equal and fails
 * otherwise.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedQuaternionEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedQuaternion FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedQuaternion SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Quaternion.Equals compares x, y, z and w exactly. A quaternion and its negation
			// describe the same rotation but still fail, as do values that are only nearly equal.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to identity, so an unconfigured condition succeeds.
			FirstVariable = SharedQuaternion.FromQuaternion(Quaternion.identity);
			SecondVariable = SharedQuaternion.FromQuaternion(Quaternion.identity);
		}
	}
}
