/*
 * Overwrites the X, Y and Z of TargetVector from each SharedFloat that is not marked None, keeps
 * the other components, and returns Success on every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector3
{
	[TaskDescription("Sets the X, Y, and Z values of the Vector3.")]
	[TaskCategory("Basic/Vector3")]
	public class SetVector3Components : Action
	{
		[Tooltip("The Vector3 to set the values of")]
		public SharedVector3 TargetVector;
		[Tooltip("The X value. Set to None to have the value ignored")]
		public SharedFloat XValue;
		[Tooltip("The Y value. Set to None to have the value ignored")]
		public SharedFloat YValue;
		[Tooltip("The Z value. Set to None to have the value ignored")]
		public SharedFloat ZValue;

		public override TaskStatus OnUpdate()
		{      
			// Vector3 is a struct, so vec3 is a copy. Only the final assignment stores the edited
			// components back.
			Vector3 vec3 = TargetVector.Value;
            // A TargetVector of (1, 2, 3) with YValue 7 and the other two fields None becomes (1,
            // 7, 3).
            if (!XValue.IsNone) {
				vec3.x = XValue.Value;
			} 
            if (!YValue.IsNone) {
				vec3.y = YValue.Value;
			} 
            if (!ZValue.IsNone) {
				vec3.z = ZValue.Value;
			}     
			TargetVector.Value = vec3;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			TargetVector = SharedVector3.FromVector3(Vector3.zero);
			XValue = SharedFloat.FromFloat(0f);
			YValue = SharedFloat.FromFloat(0f);
			ZValue = SharedFloat.FromFloat(0f);
		}
	}
}
