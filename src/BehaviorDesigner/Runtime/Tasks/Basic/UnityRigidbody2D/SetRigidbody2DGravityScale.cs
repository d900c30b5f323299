/*
 * Sets a Rigidbody2D's gravity scale from a shared float. OnStart caches the body for the resolved
 * GameObject. OnUpdate writes the scale and returns Success, or returns Failure with a warning
 * when no Rigidbody2D exists.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Sets the gravity scale of the Rigidbody2D. Returns Success.")]
	public class SetRigidbody2DGravityScale : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The gravity scale of the Rigidbody2D")]
		public SharedFloat GravityScale;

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
			// The scale multiplies global 2D gravity for this body only. For example, 0.5 halves
			// the pull and 2 doubles it.
			this.targetRigidbody2D.gravityScale = this.GravityScale.Value;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			// A default of 0 means an unconfigured task switches gravity off for the body.
			this.GravityScale = SharedFloat.FromFloat(0f);
		}
	}
}
