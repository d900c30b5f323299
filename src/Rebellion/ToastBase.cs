/*
 * Shared base for toasts. It caches the RectTransform in Awake, and in Update it closes on any
 * touch when CloseOnTouch is set, or once the time elapsed under AutoHide reaches Duration seconds
 * (default 2). Close destroys this object, and subclasses override it to destroy their frame or
 * mask instead.
 */
using UnityEngine;

namespace Rebellion {
    public abstract class ToastBase: MonoBehaviour {
        protected GameObject maskObject;
        protected RectTransform rectTransform;
        private bool _hideWhenClicked;
        public bool AutoHide;
        public float Duration = 2;
        private float _currentTime;

        public bool CloseOnTouch {
            set { _hideWhenClicked = value; }
        }

        protected virtual void Awake() {
            rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// The pivot is set first so the given world position is where that pivot point lands; for
        /// example, pivot (0.5, 0) puts the toast's bottom centre there.
        /// </summary>
        public void SetPosition(Vector2 position, Vector2 pivot) {
            rectTransform.pivot = pivot;
            rectTransform.position = position;
        }

        public virtual void Close() {
            Destroy(gameObject);
        }

        private void Update() {
            if (_hideWhenClicked) {
                // Any touch closes the toast, even one outside it, and this check and the timer
                // below can both call Close in the same frame.
                if (Input.touchCount > 0) {
                    Close();
                }
            }
            if (AutoHide) {
                _currentTime += Time.deltaTime;
                if (_currentTime >= Duration) {
                    Close();
                }
            }
        }
    }
}
