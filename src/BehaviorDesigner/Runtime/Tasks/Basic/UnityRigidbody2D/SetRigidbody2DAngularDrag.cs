/*
 * Writes a shared float into a Rigidbody2D's angular drag. OnStart caches the body per resolved
 * GameObject. OnUpdate either assigns the value and succeeds, or logs a warning and fails when no
 * body is present.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Sets the angular drag of the Rigidbody2D. Returns Success.")]
	public class SetRigidbody2DAngularDrag : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The angular drag of the Rigidbody2D")]
		public SharedFloat AngularDrag;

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
			// The value is assigned unchanged, with no clamping, and overwrites any earlier
			// setting on each run.
			this.targetRigidbody2D.angularDrag = this.AngularDrag.Value;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			// With this default, an unconfigured task sets angular drag to 0 and so removes
			// rotational damping.
			this.AngularDrag = SharedFloat.FromFloat(0f);
		}
	}
}
