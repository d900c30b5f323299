/*
 * Simple text toast. Create uses the parent it is given, or else the object tagged "UICanvas", or
 * else the first Canvas found. It loads "Prefab/Toast" into a static cache once, instantiates it
 * under that parent and sets the text. Awake finds the "Message" child's Text; Instantiate runs
 * Awake on an active prefab before returning, so SetMessage in Create can use it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion {
    public class Toast: ToastBase {
        private static GameObject toastPrefab;
        private Text text;

        public static Toast Create(string message, Transform parent = null) {
            if (parent == null) {
                var go = GameObject.FindGameObjectWithTag("UICanvas");
                if (go != null) {
                    parent = go.transform;
                } else {
                    parent = Object.FindObjectOfType<Canvas>().transform;
                }
            }
            if (toastPrefab == null) {
                toastPrefab = Resources.Load<GameObject>("Prefab/Toast");
            }
            var toastGo = GameObject.Instantiate(toastPrefab);
            toastGo.transform.SetParent(parent, false);
            var toast = toastGo.GetComponent<Toast>();
            toast.SetMessage(message);
            return toast;
        }

        protected override void Awake() {
            base.Awake();
            text = transform.Find("Message").GetComponent<Text>();
        }

        public void SetMessage(string content) {
            text.text = content;
        }
    }
}
