/*
 * Measures, in degrees, how far a target point lies from a source object's forward direction and
 * writes the angle to AngleResult. OnStart resolves and caches the source Transform. OnUpdate
 * depends on that cache: it builds the target point from TargetObject and TargetPosition,
 * optionally levels it, and compares the direction to it with the forward vector.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityTransform
{
    [TaskCategory("Basic/Transform")]
    [TaskDescription("Gets the Angle between a GameObject's forward direction and a target. Returns Success.")]
    public class GetAngleToTarget : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject SourceObject;
        [Tooltip("The target object to measure the angle to. If null the targetPosition will be used.")]
        public SharedGameObject TargetObject;
        [Tooltip("The world position to measure an angle to. If the targetObject is also not null, this value is used as an offset from that object's position.")]
        public SharedVector3 TargetPosition;
        [Tooltip("Ignore height differences when calculating the angle?")]
        public SharedBool IgnoreHeight = SharedBool.FromBool(true);

        [RequiredField]
        [Tooltip("The angle to the target")]
        public SharedFloat AngleResult;

        /// <summary>
        /// Transform of the source object. OnStart refreshes it only when the resolved object
        /// differs from prevGameObject, so restarting on the same object skips GetComponent.
        /// </summary>
        private Transform cachedTransform;
        private GameObject prevGameObject;

        public override void OnStart()
        {
            var currentGameObject = GetDefaultGameObject(SourceObject.Value);
            if (currentGameObject != prevGameObject) {
                cachedTransform = currentGameObject.GetComponent<Transform>();
                prevGameObject = currentGameObject;
            }
        }

        public override TaskStatus OnUpdate()
        {
            // Without a cached Transform the task logs a warning and reports Failure instead of
            // computing an angle.
            if (cachedTransform == null) {
                Debug.LogWarning("Transform is null");
                return TaskStatus.Failure;
            }
            Vector3 targetPosition;
            // When TargetObject is set, TargetPosition is read as a point in that object's local
            // space, so it is rotated and scaled with the object; (0, 0, 0) gives the object's own
            // position. Otherwise TargetPosition is a world position.
            if (TargetObject.Value != null) {
                targetPosition = TargetObject.Value.transform.TransformPoint(TargetPosition.Value);
            } else {
                targetPosition = TargetPosition.Value;
            }
            // Only the target is moved to the source's height, and the forward vector keeps any
            // vertical tilt. Example: a source at the origin facing +z and a target at (1, 5, 1)
            // give the point (1, 0, 1), so the angle is 45 degrees.
            if (IgnoreHeight.Value) {
                targetPosition.y = cachedTransform.position.y;
            }

            var direction = targetPosition - cachedTransform.position;
            // Vector3.Angle is unsigned, from 0 to 180, so targets mirrored left and right of
            // forward give the same value.
            AngleResult.Value = Vector3.Angle(direction, cachedTransform.forward);
            
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            SourceObject = null;
            TargetObject = null;
            TargetPosition = SharedVector3.FromVector3(Vector3.zero);
            IgnoreHeight = SharedBool.FromBool(true);
            AngleResult = SharedFloat.FromFloat(0f);
        }
    }
}
