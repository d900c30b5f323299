/*
 * Overwrites chosen components of TargetVector in place and keeps any component whose SharedFloat
 * is marked None. Returns Success on every tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityVector2
{
    [TaskDescription("Sets the X and Y values of the Vector2.")]
    [TaskCategory("Basic/Vector2")]
    public class SetVector2Components : Action
    {
        [Tooltip("The Vector2 to set the values of")]
        public SharedVector2 TargetVector;
        [Tooltip("The X value. Set to None to have the value ignored")]
        public SharedFloat XValue;
        [Tooltip("The Y value. Set to None to have the value ignored")]
        public SharedFloat YValue;

        public override TaskStatus OnUpdate()
        {      
            // Vector2 is a struct, so vec3 is a copy. The edits reach the shared variable only
            // through the assignment at the end.
            Vector2 vec3 = TargetVector.Value;
            // Each None field is skipped: a TargetVector of (1, 2) with XValue 5 and YValue None
            // becomes (5, 2).
            if (!XValue.IsNone) {
                vec3.x = XValue.Value;
            } 
            if (!YValue.IsNone) {
                vec3.y = YValue.Value;
            }     
            TargetVector.Value = vec3;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetVector = SharedVector2.FromVector2(Vector2.zero);
            XValue = SharedFloat.FromFloat(0f);
            YValue = SharedFloat.FromFloat(0f);
        }
    }
}
