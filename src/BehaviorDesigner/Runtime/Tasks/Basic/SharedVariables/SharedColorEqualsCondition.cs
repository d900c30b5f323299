/*
 * Behavior tree condition that succeeds when two SharedColor values are equal and fails otherwise.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedColorEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedColor FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedColor SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Color.Equals compares r, g, b and a exactly, so colors that differ only slightly
			// fail, as do colors that differ only in alpha.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to black, so an unconfigured condition succeeds.
			FirstVariable = SharedColor.FromColor(Color.black);
			SecondVariable = SharedColor.FromColor(Color.black);
		}
	}
}
