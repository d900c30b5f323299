/*
 * A Dropdown that puts its popup list and its click blocker on the camera sorting layer, and logs
 * cancel, click and submit events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rebellion
{
    public class DropdownG : Dropdown
    {
        protected override GameObject CreateDropdownList(GameObject template)
        {
            var GO = base.CreateDropdownList(template);
            var canvas = GO.GetComponent<Canvas>();
            canvas.sortingLayerID = SortingLayers.CameraLayerId;
            // Order 2 keeps the list above the blocker at order 1, so clicks on the list reach it
            // while clicks elsewhere hit the blocker.
            canvas.sortingOrder = 2;
            return GO;
        }

        protected override GameObject CreateBlocker(Canvas rootCanvas)
        {
            var GO = base.CreateBlocker(rootCanvas);
            var canvas = GO.GetComponent<Canvas>();
            canvas.sortingLayerID = SortingLayers.CameraLayerId;
            canvas.sortingOrder = 1;
            return GO;
        }


        public override void OnCancel(BaseEventData eventData)
        {
            base.OnCancel(eventData);
            Debug.LogError("cancel");
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            Debug.LogError("click");
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            // The base handler is not called here, so a submit event only logs.
            Debug.LogError("submit");
        }
    }
}
