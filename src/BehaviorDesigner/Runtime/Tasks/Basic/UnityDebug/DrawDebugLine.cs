/*
 * Draws a colored line between two shared positions with Unity's Debug.DrawLine, and succeeds on
 * every update.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityDebug
{
    [TaskCategory("Basic/Debug")]
    [TaskDescription("Draws a debug line")]
    public class DrawDebugLine : Action
    {
        [Tooltip("The start position")]
        public SharedVector3 StartPosition;
        [Tooltip("The end position")]
        public SharedVector3 EndPosition;
        [Tooltip("The color")]
        public SharedColor LineColor = SharedColor.FromColor(Color.white);
        [Tooltip("Duration the line will be visible for in seconds.\nDefault: 0 means 1 frame.")]
        public SharedFloat Duration;
        [Tooltip("Whether the line should show through world geometry.")]
        public SharedBool DepthTest = SharedBool.FromBool(true);

        public override TaskStatus OnUpdate()
        {
            // Debug.DrawLine draws in the Scene view, and in the Game view only when gizmos are
            // on. A Duration of 0 shows the line for a single frame, so the task has to run on
            // each tick to keep it visible.
            UnityEngine.Debug.DrawLine(StartPosition.Value, EndPosition.Value, LineColor.Value, Duration.Value, DepthTest.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            StartPosition = SharedVector3.FromVector3(Vector3.zero);
            EndPosition = SharedVector3.FromVector3(Vector3.zero);
            LineColor = SharedColor.FromColor(Color.white);
            Duration = SharedFloat.FromFloat(0f);
            DepthTest = SharedBool.FromBool(true);
        }
    }
}
