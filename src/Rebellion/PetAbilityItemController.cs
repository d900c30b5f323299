/*
 * Shows the ToastText string in a toast with an up arrow at this object's position, under the
 * nearest parent Canvas.
 */
using UnityEngine;

namespace Rebellion
{
    public sealed class PetAbilityItemController : MonoBehaviour
    {
        public string ToastText { get; set; }

        public void OnClick()
        {
            Transform canvas = GetComponentInParent<Canvas>().transform;
            MessageToast.Create(canvas, ToastText, transform.position, ArrowFrame.ArrowDirection.Up, 0.3f);
        }
    }
}
