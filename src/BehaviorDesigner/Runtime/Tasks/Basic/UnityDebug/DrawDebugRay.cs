/*
 * Draws a debug ray from a shared origin along a shared direction, and succeeds on every update.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityDebug
{
    [TaskCategory("Basic/Debug")]
    [TaskDescription("Draws a debug ray")]
    public class DrawDebugRay : Action
    {
        [Tooltip("The position")]
        public SharedVector3 RayOrigin;
        [Tooltip("The direction")]
        public SharedVector3 RayDirection;
        [Tooltip("The color")]
        public SharedColor RayColor = SharedColor.FromColor(Color.white);

        public override TaskStatus OnUpdate()
        {
            // DrawRay ends the ray at origin plus direction, so the length of the direction sets
            // the ray's length. For example, origin (0,0,0) with direction (0,2,0) reaches
            // (0,2,0). No duration is passed, so the ray lasts one frame.
            UnityEngine.Debug.DrawRay(RayOrigin.Value, RayDirection.Value, RayColor.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            RayOrigin = SharedVector3.FromVector3(Vector3.zero);
            RayDirection = SharedVector3.FromVector3(Vector3.zero);
            RayColor = SharedColor.FromColor(Color.white);
        }
    }
}
