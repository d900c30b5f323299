/*
 * Behavior tree action that copies one SharedColor's value into another within a single update and
 * then reports success, never staying running.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskDescription("Sets the SharedColor variable to the specified object. Returns Success.")]
	[TaskCategory("Basic/SharedVariable")]
	public class SetSharedColorValue : Action
	{
		[Tooltip("The value to set the SharedColor to")]
		public SharedColor ValueToSet;
		[RequiredField]
		[Tooltip("The SharedColor to set")]
		public SharedColor TargetVariable;
		
		public override TaskStatus OnUpdate()
		{
			TargetVariable.Value = ValueToSet.Value;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Reset defaults both fields to black (0,0,0,1), so an unconfigured task writes black
			// over black.
			ValueToSet = SharedColor.FromColor(Color.black);
			TargetVariable = SharedColor.FromColor(Color.black);
		}
	}
}
