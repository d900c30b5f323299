/*
 * A toast that sits as a child of a MaskUI. SetMask subscribes to the mask's click so that any
 * click closes the toast. Close destroys the mask object, which also removes the toast under it.
 */
using UnityEngine;

namespace Rebellion
{
    public class MaskToast : ToastBase
    {
        public void SetMask(MaskUI mask)
        {
            transform.SetParent(mask.transform, false);
            maskObject = mask.gameObject;
            mask.ClickEvent += OnMaskClicked;
        }

        public void OnMaskClicked()
        {
            Close();
        }

        public override void Close()
        {
            Destroy(maskObject);
        }
    }
}
