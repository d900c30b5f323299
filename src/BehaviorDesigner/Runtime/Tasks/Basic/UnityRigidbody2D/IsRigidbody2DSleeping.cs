/*
 * Behavior tree conditional that reports whether a cached Rigidbody2D is asleep in the physics
 * engine. OnStart resolves and caches the component per GameObject. OnUpdate maps IsSleeping to
 * Success or Failure.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody2D
{
	[TaskCategory("Basic/Rigidbody2D"), TaskDescription("Returns Success if the Rigidbody2D is sleeping, otherwise Failure.")]
	public class IsRigidbody2DSleeping : Conditional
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
			// An awake body and a missing body both return Failure, so the parent cannot tell them
			// apart by status alone.
			if (!this.targetRigidbody2D.IsSleeping())
			{
				return TaskStatus.Failure;
			}
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
		}
	}
}
