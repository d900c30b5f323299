/*
 * Behavior tree action that copies one SharedFloat's value into another within a single update and
 * then reports success.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Sets the SharedFloat variable to the specified object. Returns Success.")]
	public class SetSharedFloatValue : Action
	{
		[Tooltip("The value to set the SharedFloat to")]
		public SharedFloat ValueToSet;
		[RequiredField]
		[Tooltip("The SharedFloat to set")]
		public SharedFloat TargetVariable;
	
		public override TaskStatus OnUpdate()
		{
			// The float is assigned unchanged, with no rounding or clamping; 2.5 stays 2.5.
			TargetVariable.Value = ValueToSet.Value;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both fields reset to 0.
			ValueToSet = SharedFloat.FromFloat(0);
			TargetVariable = SharedFloat.FromFloat(0);
		}
	}
}
