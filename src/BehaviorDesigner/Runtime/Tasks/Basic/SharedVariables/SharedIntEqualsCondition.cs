/*
 * Behavior tree condition that succeeds when two SharedInt values are equal and fails otherwise.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedIntEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedInt FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedInt SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// Exact integer comparison: 3 against 3 succeeds, 3 against 4 fails.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to 0, so an unconfigured condition succeeds.
			FirstVariable = SharedInt.FromInt(0);
			SecondVariable = SharedInt.FromInt(0);
		}
	}
}
