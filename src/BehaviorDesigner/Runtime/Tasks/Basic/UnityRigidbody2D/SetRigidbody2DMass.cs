/*
 * Writes a shared float to a Rigidbody2D's mass. The component is cached in OnStart and refreshed
 * only when the resolved GameObject changes. OnUpdate assigns the mass and succeeds, or fails with
 * a warning when no body is cached.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Sets the mass of the Rigidbody2D. Returns Success.")]
	public class SetRigidbody2DMass : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The mass of the Rigidbody2D")]
		public SharedFloat Mass;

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
			// The value is passed straight to the physics component without any range check in
			// this code.
			this.targetRigidbody2D.mass = this.Mass.Value;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			// With this default, an unconfigured task writes a mass of 0.
			this.Mass = SharedFloat.FromFloat(0f);
		}
	}
}
