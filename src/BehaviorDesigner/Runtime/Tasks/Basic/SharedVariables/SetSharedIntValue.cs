/*
 * Behavior tree action that copies one SharedInt's value into another within a single update and
 * then reports success.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Sets the SharedInt variable to the specified object. Returns Success.")]
	public class SetSharedIntValue : Action
	{
		[Tooltip("The value to set the SharedInt to")]
		public SharedInt ValueToSet;
		[RequiredField]
		[Tooltip("The SharedInt to set")]
		public SharedInt TargetVariable;
		
		public override TaskStatus OnUpdate()
		{
			// Plain integer assignment: 7 in ValueToSet makes TargetVariable 7.
			TargetVariable.Value = ValueToSet.Value;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both fields reset to 0.
			ValueToSet = SharedInt.FromInt(0);
			TargetVariable = SharedInt.FromInt(0);
		}
	}
}
