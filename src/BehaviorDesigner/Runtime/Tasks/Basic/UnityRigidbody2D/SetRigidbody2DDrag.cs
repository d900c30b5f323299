/*
 * Assigns a shared float to a Rigidbody2D's linear drag. OnStart caches the component per resolved
 * GameObject. OnUpdate sets the drag and succeeds, or logs a warning and fails when the body is
 * missing.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Sets the drag of the Rigidbody2D. Returns Success.")]
	public class SetRigidbody2DDrag : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The drag of the Rigidbody2D")]
		public SharedFloat Drag;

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
			// The value is applied as given on every run. Nothing here restores the previous drag
			// afterwards.
			this.targetRigidbody2D.drag = this.Drag.Value;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			// With this default, an unconfigured task writes a drag of 0.
			this.Drag = SharedFloat.FromFloat(0f);
		}
	}
}
