/*
 * Sets a Rigidbody2D's angular velocity from a shared float. The body is cached in OnStart and
 * looked up again only if the resolved GameObject changes. OnUpdate assigns the value and returns
 * Success, or returns Failure with a warning when there is no Rigidbody2D.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Sets the angular velocity of the Rigidbody2D. Returns Success.")]
	public class SetRigidbody2DAngularVelocity : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The angular velocity of the Rigidbody2D")]
		public SharedFloat AngularVelocity;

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
			// Assignment replaces the current spin rather than adding to it. For example, a body
			// turning at 90 degrees per second with AngularVelocity set to 30 continues at 30.
			this.targetRigidbody2D.angularVelocity = this.AngularVelocity.Value;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			this.AngularVelocity = SharedFloat.FromFloat(0f);
		}
	}
}
