/*
 * Copies the height of a CharacterController into a shared float each time the task runs. OnStart
 * resolves the target through GetDefaultGameObject and caches its CharacterController, and
 * OnUpdate reads only that cache. Because of this, OnStart has to run before OnUpdate on every
 * run.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
    [TaskCategory("Basic/CharacterController")]
    [TaskDescription("Stores the height of the CharacterController. Returns Success.")]
    public class StoreCharacterHeight : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [RequiredField]
        [Tooltip("The height of the CharacterController")]
        public SharedFloat Height;

        private CharacterController characterController;
        private GameObject prevGameObject;

        public override void OnStart()
        {
            var currentGameObject = GetDefaultGameObject(TargetObject.Value);
            // The component lookup is skipped when the resolved object is the same one cached last
            // time, so reruns on one object reuse the cached reference.
            if (currentGameObject != prevGameObject) {
                characterController = currentGameObject.GetComponent<CharacterController>();
                prevGameObject = currentGameObject;
            }
        }
        
        public override TaskStatus OnUpdate()
        {
            // If the component is missing, the null cache makes the task log a warning and return
            // Failure, and Height is left unchanged.
            if (characterController == null) {
                Debug.LogWarning("CharacterController is null");
                return TaskStatus.Failure;
            }
            Height.Value = characterController.height;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            Height = SharedFloat.FromFloat(0f);
        }
    }
}
