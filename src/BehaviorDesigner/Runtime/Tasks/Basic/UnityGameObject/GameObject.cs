/*
 * Behavior tree tasks that act on one GameObject. Three conditionals test the object's active
 * flags or its tag and map the result straight to Success or Failure. Two actions destroy the
 * object, either deferred, after a delay or at once. One action looks an object up by name and
 * writes it into a shared variable. Each task resolves its target in every OnUpdate by passing the
 * current TargetGameObject value to GetDefaultGameObject, so a change to the shared variable takes
 * effect on the next tick.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
    [TaskDescription("Returns Success if the GameObject is active in the hierarchy, otherwise Failure.")]
    [TaskCategory("Basic/GameObject")]
    public class IsActiveInHierarchy : Conditional
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;

        public override TaskStatus OnUpdate()
        {
            // activeInHierarchy is false when this object or any of its parents is inactive, so an
            // object switched on by itself still fails here under a disabled parent.
            GameObject currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            if (!currentGameObject.activeInHierarchy) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
        }
    }

    [TaskCategory("Basic/GameObject")]
    [TaskDescription("Returns Success if the GameObject is active in the hierarchy, otherwise Failure.")]
    public class IsActiveSelf : Conditional
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;

        public override TaskStatus OnUpdate()
        {
            // activeSelf reads only this object's own flag, so an object switched on under a
            // disabled parent still yields Success.
            GameObject currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            if (!currentGameObject.activeSelf) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
        }
    }

    [TaskCategory("Basic/GameObject")]
    [TaskDescription("Returns Success if tags match, otherwise Failure.")]
    public class CompareTags : Conditional
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The tag to compare against")]
        public SharedString TagToCompare;

        public override TaskStatus OnUpdate()
        {
            GameObject currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            // CompareTag needs an exact match, and Unity reports an error when TagToCompare names
            // a tag that is not defined in the project.
            if (!currentGameObject.CompareTag(TagToCompare.Value)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
            TagToCompare = SharedString.FromString(string.Empty);
        }
    }

    [TaskCategory("Basic/GameObject")]
    [TaskDescription("Destorys the specified GameObject. Returns Success.")]
    public class DestroyGameObject : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("Time to destroy the GameObject in")]
        public float DelaySeconds;

        public override TaskStatus OnUpdate()
        {
            GameObject currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            // An exact zero takes the plain Destroy call, which removes the object at the end of
            // the frame. Any other value schedules it later: for example, 2.5 destroys it 2.5
            // seconds from now. Either way the task returns Success at once without waiting for
            // the object to go.
            if (DelaySeconds == 0) {
                Object.Destroy(currentGameObject);
            } else {
                Object.Destroy(currentGameObject, DelaySeconds);
            }
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
            // Zero selects the undelayed Destroy branch in OnUpdate.
            DelaySeconds = 0;
        }
    }

    [TaskDescription("Destorys the specified GameObject immediately. Returns Success.")]
    [TaskCategory("Basic/GameObject")]
    public class DestroyGameObjectImmediate : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;

        public override TaskStatus OnUpdate()
        {
            GameObject currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            // DestroyImmediate removes the object within this call rather than at the end of the
            // frame. Any code later in the same frame that still holds a reference sees it already
            // destroyed.
            Object.DestroyImmediate(currentGameObject);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
        }
    }

    [TaskDescription("Finds a GameObject by name. Returns Success.")]
    [TaskCategory("Basic/GameObject")]
    public class FindGameObject : Action
    {
        [Tooltip("The GameObject name to find")]
        public SharedString GameObjectName;
        [Tooltip("The object found by name")]
        [RequiredField]
        public SharedGameObject FoundGameObject;

        public override TaskStatus OnUpdate()
        {
            // GameObject.Find searches active objects only and gives null when no name matches.
            // That null is still written to FoundGameObject and the task still reports Success, so
            // later tasks must check the stored value.
            FoundGameObject.Value = GameObject.Find(GameObjectName.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            GameObjectName = null;
            FoundGameObject = null;
        }
    }
}
