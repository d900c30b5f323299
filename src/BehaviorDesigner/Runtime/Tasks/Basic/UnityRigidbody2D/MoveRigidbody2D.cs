/*
 * Moves a Rigidbody2D toward a shared target position. OnStart caches the component for the
 * resolved GameObject. OnUpdate issues one MovePosition call and reports Success without waiting
 * for the move to finish, or fails with a warning when no body is cached.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Moves the Rigidbody2D to the specified position. Returns Success.")]
	public class MoveRigidbody2D : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The new position of the Rigidbody")]
		public SharedVector2 TargetPosition;

		private Rigidbody2D targetRigidbody2D;

		private GameObject prevGameObject;

		public override void OnStart()
		{
			GameObject value = base.GetDefaultGameObject(this.TargetGameObject.Value);
			if (value != this.prevGameObject)
			{
				this.targetRigidbody2D = value.GetComponent<Rigidbody2D>();
				this.prevGameObject = value;
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (this.targetRigidbody2D == null)
			{
				Debug.LogWarning("Rigidbody is null");
				return TaskStatus.Failure;
			}
			// MovePosition applies the move during the next physics step rather than immediately.
			// Reading the position right after this task can still show the old value.
			this.targetRigidbody2D.MovePosition(this.TargetPosition.Value);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			this.TargetPosition = SharedVector2.FromVector2(Vector2.zero);
		}
	}
}
