/*
 * Clones SourceObject at a given position and rotation, stores the new copy in InstantiatedObject,
 * and succeeds.
 */
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskCategory("Basic/GameObject")]
    [TaskDescription("Instantiates a new GameObject. Returns Success.")]
    public class InstantiateGameObject : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject SourceObject;
        [Tooltip("The position of the new GameObject")]
        public SharedVector3 SpawnPosition;
        [Tooltip("The rotation of the new GameObject")]
        public SharedQuaternion SpawnRotation = SharedQuaternion.FromQuaternion(Quaternion.identity);
        [SharedRequired]
        [Tooltip("The instantiated GameObject")]
        public SharedGameObject InstantiatedObject;

        public override TaskStatus OnUpdate()
        {
            // SourceObject's value goes straight to Instantiate without passing through
            // GetDefaultGameObject. A new clone is created on every run of the task.
            InstantiatedObject.Value = UnityEngine.GameObject.Instantiate(SourceObject.Value, SpawnPosition.Value, SpawnRotation.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // InstantiatedObject is not reset, so it keeps whatever it last referenced.
            SourceObject = null;
            SpawnPosition = SharedVector3.FromVector3(Vector3.zero);
            SpawnRotation = SharedQuaternion.FromQuaternion(Quaternion.identity);
        }
    }
}
