/*
 * Behavior tree condition that succeeds when two SharedBool values match and fails otherwise. It
 * is evaluated once per update.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedBoolEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedBool FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedBool SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Success when both are true or both are false; true against false fails.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to false, so an unconfigured condition succeeds.
			FirstVariable = SharedBool.FromBool(false);
			SecondVariable = SharedBool.FromBool(false);
		}
	}
}
