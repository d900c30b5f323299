/*
 * Behavior tree action that stores a GameObject in a shared variable within a single update and
 * always reports success. A missing source value can fall back to the GameObject that owns this
 * task.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
	[TaskDescription("Sets the SharedGameObject variable to the specified object. Returns Success.")]
	[TaskCategory("Basic/SharedVariable")]
	public class SetSharedGameObjectValue : Action
	{
		[Tooltip("The value to set the SharedGameObject to. If null the variable will be set to the current GameObject")]
		public SharedGameObject ValueToSet;
		[RequiredField]
		[Tooltip("The SharedGameObject to set")]
		public SharedGameObject TargetVariable;
		[Tooltip("Can the target value be null?")]
		public SharedBool AllowNull;

		public override TaskStatus OnUpdate()
		{
            // A non-null ValueToSet is always stored. When it is null, AllowNull decides: true
            // stores null, false stores this task's own gameObject. Example: ValueToSet null and
            // AllowNull false, so TargetVariable receives the owner.
            TargetVariable.Value = ValueToSet.Value != null || AllowNull.Value ? ValueToSet.Value : gameObject;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			// AllowNull defaults to false, so after a reset a null source falls back to the owner.
			AllowNull = SharedBool.FromBool(false);
		    ValueToSet = null;
		    TargetVariable = null;
		}
	}
}
