/*
 * Behavior tree condition that succeeds when two SharedRect values are equal and fails otherwise.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskCategory("Basic/SharedVariable")]
	[TaskDescription("Returns success if the variable value is equal to the compareTo value.")]
	public class SharedRectEqualsCondition : Conditional
	{
		[Tooltip("The first variable to compare")]
		public SharedRect FirstVariable;
		[Tooltip("The variable to compare to")]
		public SharedRect SecondVariable;
		
		public override TaskStatus OnUpdate()
		{
			// Rect.Equals compares x, y, width and height exactly, so rectangles at the same
			// position but of different sizes fail.
			if (!FirstVariable.Value.Equals(SecondVariable.Value)) {
				return TaskStatus.Failure;
			}
			
			return TaskStatus.Success;
		}
		
		public override void OnReset()
		{
			// Both reset to a zero-sized rect at the origin, so an unconfigured condition
			// succeeds.
			FirstVariable = SharedRect.FromRect(new Rect());
			SecondVariable = SharedRect.FromRect(new Rect());
		}
	}
}
