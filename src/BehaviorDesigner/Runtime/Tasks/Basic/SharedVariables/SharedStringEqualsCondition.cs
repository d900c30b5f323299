/*
 * Behavior tree condition that succeeds when two SharedString values are equal and fails
 * otherwise.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedStringEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedString FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedString SecondVariable;

		public override TaskStatus OnUpdate()
		{
			// string.Equals is ordinal and case-sensitive, so "Door" against "door" fails.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// Both reset to empty strings, so an unconfigured condition succeeds.
			FirstVariable = SharedString.FromString("");
			SecondVariable = SharedString.FromString("");
		}
	}
}
