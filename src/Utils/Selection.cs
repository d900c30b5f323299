/*
 * Keeps an on/off state for a component and links it to a SelectionGroup. While enabled and
 * active, the item is registered with its group, and it leaves the group when disabled. Each state
 * change is reported to the group, which then unselects the other members, and is also raised
 * through onValueChanged with the new value.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Utils
{
    public class Selection : MonoBehaviour
    {
        [SerializeField]
        private SelectionGroup _group;
        [SerializeField]
        private bool _isOn;

        public SelectionGroup Group
        {
            get { return _group; }
            set
            {
                SetSelectionGroup(value, true);
            }
        }

        private void OnEnable()
        {
            SetSelectionGroup(_group, false);
        }

        private void OnDisable()
        {
            SetSelectionGroup(null, false);
        }
        
        /// <summary>
        /// Always leaves the old group first. With setNewGroup false it re-registers with the
        /// current group (OnEnable), or only unregisters (OnDisable, where IsActive is false and
        /// the null argument is ignored).
        /// </summary>
        private void SetSelectionGroup(SelectionGroup newGroup, bool setNewGroup)
        {
            SelectionGroup oldGroup = _group;

            if (_group != null)
            {
                _group.UnregisterSelection(this);
            }

            if (setNewGroup)
            {
                _group = newGroup;
            }

            // During OnDisable, the item is no longer active, so it is not registered again.
            if (_group != null && IsActive())
            {
                _group.RegisterSelection(this);
            }

            // Only a real group change notifies: giving an on item group B while it sat in group A
            // notifies B, while OnEnable passes the same group and skips this.
            if (newGroup != null && newGroup != oldGroup && _isOn && IsActive())
            {
                _group.NoitifySelected(this);
            }
        }

        private bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public void Select()
        {
            // Returns early when already on, so repeated calls raise no event and don't notify the
            // group again.
            if (_isOn) return;

            Debug.Log("select " + name);
            _isOn = true;

            if (_group != null && IsActive())
            {
                _group.NoitifySelected(this);
            }

            onValueChanged.Invoke(_isOn);
        }

        public void UnSelect()
        {
            if (!_isOn) return;

            Debug.Log("unselect " + name);
            _isOn = false;

            if (_group != null && IsActive())
            {
                _group.NoitifySelected(this);
            }

            onValueChanged.Invoke(_isOn);
        }

        [System.Serializable]
        public class SelectionEvent : UnityEvent<bool> { }
        public SelectionEvent onValueChanged = new SelectionEvent();
    }
}
