/*
 * Copies the center of a CharacterController into a shared Vector3 each time the task runs.
 * OnStart resolves the target through GetDefaultGameObject and caches its CharacterController.
 * OnUpdate then reads only that cached component, so OnStart must run first on each run of the
 * task.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
    [TaskCategory("Basic/CharacterController")]
    [TaskDescription("Stores the center of the CharacterController. Returns Success.")]
    public class StoreCharacterCenter : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [Tooltip("The center of the CharacterController")]
        [RequiredField]
        public SharedVector3 Center;

        private CharacterController characterController;
        private GameObject prevGameObject;

        public override void OnStart()
        {
            var currentGameObject = GetDefaultGameObject(TargetObject.Value);
            // GetComponent is called again only when the resolved object differs from the one
            // cached on the previous run, so repeated runs on the same object reuse the cached
            // component.
            if (currentGameObject != prevGameObject) {
                characterController = currentGameObject.GetComponent<CharacterController>();
                prevGameObject = currentGameObject;
            }
        }
        
        public override TaskStatus OnUpdate()
        {
            // If the object has no CharacterController, the cache stays null, a warning is logged
            // and the task fails without writing Center.
            if (characterController == null) {
                Debug.LogWarning("CharacterController is null");
                return TaskStatus.Failure;
            }
            Center.Value = characterController.center;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            Center = SharedVector3.FromVector3(Vector3.zero);
        }
    }
}
