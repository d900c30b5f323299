/*
 * Action tasks that change one setting on a Light component: its culling mask, shadow type or spot
 * angle. Each task resolves its target in OnStart. It fetches the Light only when that object
 * differs from the one seen on the previous run, and keeps the component in a private field
 * between runs. OnUpdate then writes the setting and returns Success, or logs a warning and
 * returns Failure when no Light was found. OnStart must run before OnUpdate for the cached field
 * to match the current target.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityLight
{
    [TaskDescription("Sets the culling mask of the light.")]
    [TaskCategory("Basic/Light")]
    public class SetCullingMask : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The culling mask to set")]
        public LayerMask CullingMask;

        /// <summary>
        /// This is the Light cached by the last OnStart. It is null before the first run or when
        /// the target has no Light.
        /// </summary>
        private Light light;
        /// <summary>
        /// This is the object GetComponent was last called on. A match lets OnStart skip the
        /// lookup.
        /// </summary>
        private GameObject prevGameObject;
        
        public override void OnStart()
        {
            var currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            // On the first run prevGameObject is null, so the lookup happens once. Pointing
            // TargetGameObject at another object triggers a new lookup.
            if (currentGameObject != prevGameObject) {
                light = currentGameObject.GetComponent<Light>();
                prevGameObject = currentGameObject;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (light == null) {
                Debug.LogWarning("Light is null");
                return TaskStatus.Failure;
            }

            // The LayerMask converts to its int bit field, where a set bit n lets the light affect
            // layer n. For example, 5 has bits 0 and 2 set, so the light affects only layers 0 and
            // 2.
            light.cullingMask = CullingMask.value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
            // -1 has all 32 bits set, so after a reset the light affects every layer.
            CullingMask = -1;
        }
    }

    [TaskCategory("Basic/Light")]
    [TaskDescription("Sets the shadow type of the light.")]
    public class SetShadowType : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The shadow type to set")]
        public LightShadows ShadowType;

        private Light light;
        private GameObject prevGameObject;
        
        public override void OnStart()
        {
            var currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            if (currentGameObject != prevGameObject) {
                light = currentGameObject.GetComponent<Light>();
                prevGameObject = currentGameObject;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (light == null) {
                Debug.LogWarning("Light is null");
                return TaskStatus.Failure;
            }

            // The enum value is assigned directly. LightShadows offers None, Hard and Soft.
            light.shadows = ShadowType;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
        }
    }

    [TaskCategory("Basic/Light")]
    [TaskDescription("Sets the spot angle of the light.")]
    public class SetSpotAngle : Action
    {
        [Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject TargetGameObject;
        [Tooltip("The spot angle to set")]
        public SharedFloat SpotAngle;

        private Light light;
        private GameObject prevGameObject;
        
        public override void OnStart()
        {
            var currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            if (currentGameObject != prevGameObject) {
                light = currentGameObject.GetComponent<Light>();
                prevGameObject = currentGameObject;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (light == null) {
                Debug.LogWarning("Light is null");
                return TaskStatus.Failure;
            }

            // spotAngle is the full cone angle in degrees, and it only affects spot lights.
            light.spotAngle = SpotAngle.Value;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
            SpotAngle = SharedFloat.FromFloat(0f);
        }
    }
}
