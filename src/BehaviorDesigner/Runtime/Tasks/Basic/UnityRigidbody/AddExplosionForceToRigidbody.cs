/*
 * Applies an explosion-style force to a 3D Rigidbody as one behavior tree action. OnStart resolves
 * the target object through GetDefaultGameObject and caches its Rigidbody, looking it up again
 * only when the resolved object differs from the previous run. OnUpdate makes one
 * AddExplosionForce call per tick and returns Success, or logs a warning and returns Failure when
 * no Rigidbody was found. OnReset restores the inspector defaults but leaves the cached component
 * in place.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityRigidbody
{
	[TaskCategory("Basic/Rigidbody"), TaskDescription("Applies a force to the rigidbody that simulates explosion effects. Returns Success.")]
	public class AddExplosionForceToRigidbody : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject TargetGameObject;

		[Tooltip("The force of the explosion")]
		public SharedFloat Force;

		[Tooltip("The position of the explosion")]
		public SharedVector3 Position;

		[Tooltip("The radius of the explosion")]
		public SharedFloat Radius;

		[Tooltip("Applies the force as if it was applied from beneath the object")]
		public float Upwards;

		[Tooltip("The type of force")]
		public ForceMode ForceType;

		private Rigidbody targetRigidbody;

		private GameObject prevGameObject;

		public override void OnStart()
		{
			GameObject value = base.GetDefaultGameObject(this.TargetGameObject.Value);
			// Skipping GetComponent when the object is unchanged avoids a lookup on every restart
			// of the task.
			if (value != this.prevGameObject)
			{
				this.targetRigidbody = value.GetComponent<Rigidbody>();
				this.prevGameObject = value;
			}
		}

		public override TaskStatus OnUpdate()
		{
			// Unity's overloaded equality also treats a destroyed component as null, so a body
			// removed after caching reaches this branch too.
			if (this.targetRigidbody == null)
			{
				Debug.LogWarning("Rigidbody is null");
				return TaskStatus.Failure;
			}
			this.targetRigidbody.AddExplosionForce(this.Force.Value, this.Position.Value, this.Radius.Value, this.Upwards, this.ForceType);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			this.TargetGameObject = null;
			this.Force = SharedFloat.FromFloat(0f);
			this.Position = SharedVector3.FromVector3(Vector3.zero);
			this.Radius = SharedFloat.FromFloat(0f);
			this.Upwards = 0f;
			this.ForceType = ForceMode.Force;
		}
	}
}
