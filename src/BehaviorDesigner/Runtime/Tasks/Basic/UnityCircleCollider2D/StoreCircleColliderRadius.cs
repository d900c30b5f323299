/*
 * Copies the radius of a CircleCollider2D into a shared float. OnStart resolves the target object
 * and caches its collider, and OnUpdate reads from that cache. The value stored is the collider's
 * own radius property, with no transform scale applied to it.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCircleCollider2D
{
    [TaskCategory("Basic/CircleCollider2D")]
    [TaskDescription("Stores the radius of the CircleCollider2D. Returns Success.")]
    public class StoreCircleColliderRadius : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetObject;
        [Tooltip("The radius of the CircleCollider2D")]
        [RequiredField]
        public SharedFloat Radius;

        private CircleCollider2D circleCollider;
        private GameObject prevGameObject;

        public override void OnStart()
        {
            var currentGameObject = GetDefaultGameObject(TargetObject.Value);
            // The collider is looked up only when the resolved object differs from the one cached
            // on the previous run.
            if (currentGameObject != prevGameObject) {
                circleCollider = currentGameObject.GetComponent<CircleCollider2D>();
                prevGameObject = currentGameObject;
            }
        }
        
        public override TaskStatus OnUpdate()
        {
            // If there is no CircleCollider2D on the object, the cache is null, a warning is
            // logged and the task fails instead of writing Radius.
            if (circleCollider == null) {
                Debug.LogWarning("CircleCollider2D is null");
                return TaskStatus.Failure;
            }
            Radius.Value = circleCollider.radius;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetObject = null;
            Radius = SharedFloat.FromFloat(0f);
        }
    }
}
