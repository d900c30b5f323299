/*
 * Behavior tree action that copies one SharedBool's value into another within a single update and
 * then reports success, so it never stays running across ticks.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Sets the SharedBool variable to the specified object. Returns Success.")]
	public class SetSharedBoolValue : Action
	{
		[Tooltip("The value to set the SharedBool to")]
		public SharedBool ValueToSet;
		[RequiredField]
		[Tooltip("The SharedBool to set")]
		public SharedBool TargetVariable;
		
		public override TaskStatus OnUpdate()
		{
			TargetVariable.Value = ValueToSet.Value;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Reset gives both fields new false variables, so an unconfigured task writes false.
			ValueToSet = SharedBool.FromBool(false);
			TargetVariable = SharedBool.FromBool(false);
		}
	}
}
