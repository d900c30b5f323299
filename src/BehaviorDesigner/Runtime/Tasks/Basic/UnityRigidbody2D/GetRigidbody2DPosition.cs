/*
 * Copies a Rigidbody2D's position into a shared Vector2 for other tasks to read. OnStart caches
 * the component of the resolved GameObject, refreshing it only when that object changes. OnUpdate
 * then writes the value and returns Success, or returns Failure with a warning when no Rigidbody2D
 * is cached.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Stores the position of the Rigidbody2D. Returns Success.")]
	public class GetRigidbody2DPosition : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The velocity of the Rigidbody2D"), RequiredField]
		public SharedVector2 Position;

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
				Debug.LogWarning("Rigidbody2D is null");
				return TaskStatus.Failure;
			}
			// The stored value is a snapshot for this tick and stays unchanged until the task runs
			// again.
			this.Position.Value = this.targetRigidbody2D.position;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			this.Position = SharedVector2.FromVector2(Vector2.zero);
		}
	}
}
