/*
 * Forces a cached Rigidbody2D out of sleep. OnStart resolves and caches the component per
 * GameObject. OnUpdate calls WakeUp and returns Success, or returns Failure with a warning when no
 * body was found.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Forces the Rigidbody2D to wake up. Returns Success.")]
	public class WakeUpRigidbody2D : Conditional
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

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
			// The body is awake once this call returns, but the physics engine may put it back to
			// sleep later if it stays at rest.
			this.targetRigidbody2D.WakeUp();
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
		}
	}
}
