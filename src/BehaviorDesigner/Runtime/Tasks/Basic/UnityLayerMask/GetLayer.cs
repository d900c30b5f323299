/*
 * An action task that reads the target GameObject's layer number, stores that layer's name in the
 * required LayerName shared variable, and returns Success.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityLayerMask
{
    [TaskDescription("Gets the layer of a GameObject.")]
    [TaskCategory("Basic/LayerMask")]
    public class GetLayer : Action
    {
        [Tooltip("The GameObject to set the layer of")]
        public SharedGameObject TargetGameObject;
        [RequiredField]
        [Tooltip("The name of the layer to get")]
        public SharedString LayerName;

        public override TaskStatus OnUpdate()
        {
            GameObject currentGameObject = GetDefaultGameObject(TargetGameObject.Value);
            // layer is an index from 0 to 31. LayerToName turns it into the name set in the
            // project's layer settings.
            LayerName.Value = LayerMask.LayerToName(currentGameObject.layer);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            TargetGameObject = null;
            LayerName = SharedString.FromString(string.Empty);
        }
    }
}
