/*
 * Shows one message bubble at a time. Create closes any previous instance, then builds a nearly
 * transparent MaskUI under the parent, an ArrowFrame inside the mask, and the toast inside the
 * frame. The order matters: the frame must hold the toast before the direction and arrow position
 * are set, and SetPosition comes last because it uses the arrow layout that CalcArrowPos produces.
 * Clicking the mask closes the toast.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class MessageToast : ArrowToast
    {
        public static MessageToast Create(Transform parent, string content,
            Vector2 position, ArrowFrame.ArrowDirection direction = ArrowFrame.ArrowDirection.Bottom, float arrowPos = 0.5f)
        {
            // Unity's bool conversion on an Object is false once it is destroyed, so a toast
            // already gone is not closed again.
            if (instance)
            {
                instance.Close();
            }

            var prefab = Resources.Load<GameObject>("Prefab/Toast/MessageToast");
            var go = UnityEngine.Object.Instantiate(prefab);
            var toast = go.GetComponent<MessageToast>();

            var mask = MaskUI.Create(parent, 0.01f);
            var arrowFrame = ArrowFrame.Create(mask.transform);
            toast.maskObject = mask.gameObject;

            mask.ClickEvent += toast.OnMaskClicked;

            toast.SetMessage(content);
            toast.SetArrowFrame(arrowFrame);
            toast.SetDirection(direction);
            toast.SetPos(arrowPos);
            toast.SetPosition(position);
            instance = toast;
            return toast;
        }

        [SerializeField] private Text _text;
        public void OnMaskClicked()
        {
            Close();
        }

        public void SetMessage(string content)
        {
            _text.text = content;
        }

        public override void Close()
        {
            // The base destroys the frame, and destroying the mask also removes anything left
            // under it. Clearing instance means the next Create has nothing to close.
            base.Close();
            Destroy(maskObject);
            instance = null;
        }

        private static MessageToast instance;
    }
}
