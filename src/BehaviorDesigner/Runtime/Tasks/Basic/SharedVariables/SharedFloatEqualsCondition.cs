/*
 * Behavior tree condition that succeeds when two SharedFloat values are equal and fails otherwise.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedFloatEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedFloat FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedFloat SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// float.Equals is exact with no tolerance, so 0.1 against 0.1000001 fails. Unlike ==,
			// it treats NaN as equal to NaN.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to 0, so an unconfigured condition succeeds.
			FirstVariable = SharedFloat.FromFloat(0);
			SecondVariable = SharedFloat.FromFloat(0);
		}
	}
}
