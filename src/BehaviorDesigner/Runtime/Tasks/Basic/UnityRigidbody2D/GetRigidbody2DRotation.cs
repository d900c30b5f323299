/*
 * Reads a Rigidbody2D's rotation into a shared float. The component is cached in OnStart per
 * resolved GameObject. OnUpdate fails with a warning if none was found and otherwise stores the
 * angle and succeeds.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskDescription("Stores the rotation of the Rigidbody2D. Returns Success."), TaskCategory("Basic/Rigidbody2D")]
	public class GetRigidbody2DRotation : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The rotation of the Rigidbody2D"), RequiredField]
		public SharedFloat Rotation;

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
			// Rigidbody2D rotation is the Z angle in degrees. This code does not normalise it, so
			// any value the body reports is stored as is.
			this.Rotation.Value = this.targetRigidbody2D.rotation;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			this.Rotation = SharedFloat.FromFloat(0f);
		}
	}
}
