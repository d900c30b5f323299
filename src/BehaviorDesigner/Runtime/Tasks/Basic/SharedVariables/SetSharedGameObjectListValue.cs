/*
 * Behavior tree action that makes one SharedGameObjectList take the value of another within a
 * single update and then reports success.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Sets the SharedGameObjectList variable to the specified object. Returns Success.")]
	public class SetSharedGameObjectListValue : Action
	{
		[Tooltip("The value to set the SharedGameObjectList to.")]
		public SharedGameObjectList ValueToSet;
		[RequiredField]
		[Tooltip("The SharedGameObjectList to set")]
		public SharedGameObjectList TargetVariable;
		
		public override TaskStatus OnUpdate()
		{
			TargetVariable.Value = ValueToSet.Value;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Reset clears both fields to null rather than to empty variables, and OnUpdate reads
			// both, so both must be assigned again before the task runs.
			ValueToSet = null;
		    TargetVariable = null;
		}
	}
}
