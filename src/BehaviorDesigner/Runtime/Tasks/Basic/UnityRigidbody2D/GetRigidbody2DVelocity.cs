/*
 * Stores a Rigidbody2D's linear velocity in a shared Vector2. OnStart caches the component,
 * repeating the lookup only when the resolved GameObject changes. OnUpdate writes the velocity and
 * returns Success, or returns Failure with a warning when there is no body.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Stores the velocity of the Rigidbody2D. Returns Success.")]
	public class GetRigidbody2DVelocity : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The velocity of the Rigidbody2D"), RequiredField]
		public SharedVector2 Velocity;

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
			// The velocity is in world units per second. It is copied once per run, so a later
			// change to the body is not reflected until the task runs again.
			this.Velocity.Value = this.targetRigidbody2D.velocity;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			this.Velocity = SharedVector2.FromVector2(Vector2.zero);
		}
	}
}
