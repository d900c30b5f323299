/*
 * Turns the CurrentEuler vector toward TargetEuler with Vector3.RotateTowards and stores the
 * result in RotationResult. The turn is limited by MaxDegreesDelta per second and the change in
 * length by MaxMagnitudeDelta. CurrentEuler is only read, so each tick starts from its present
 * value.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector3
{
	[TaskCategory("Basic/Vector3")]
	[TaskDescription("Rotate the current rotation to the target rotation.")]
	public class RotateVector3Towards : Action
	{
		[Tooltip("The current rotation in euler angles")]
		public SharedVector3 CurrentEuler;
		[Tooltip("The target rotation in euler angles")]
		public SharedVector3 TargetEuler;
		[Tooltip("The maximum delta of the degrees")]
		public SharedFloat MaxDegreesDelta;
		[Tooltip("The maximum delta of the magnitude")]
		public SharedFloat MaxMagnitudeDelta;
		[RequiredField]
		[Tooltip("The rotation resut")]
		public SharedVector3 RotationResult;

		public override TaskStatus OnUpdate()
		{
			// RotateTowards takes radians, so the degree rate is converted and scaled by frame
			// time: 90 at 0.02 s allows 1.8 degrees, about 0.0314 radians. MaxMagnitudeDelta is
			// not scaled by Time.deltaTime, so it limits each call rather than each second.
			RotationResult.Value = Vector3.RotateTowards(CurrentEuler.Value, TargetEuler.Value, MaxDegreesDelta.Value * Mathf.Deg2Rad * Time.deltaTime, MaxMagnitudeDelta.Value);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
            CurrentEuler = SharedVector3.FromVector3(Vector3.zero);
            TargetEuler = SharedVector3.FromVector3(Vector3.zero);
            RotationResult = SharedVector3.FromVector3(Vector3.zero);
			MaxDegreesDelta = SharedFloat.FromFloat(0f);
			MaxMagnitudeDelta = SharedFloat.FromFloat(0f);
		}
	}
}
