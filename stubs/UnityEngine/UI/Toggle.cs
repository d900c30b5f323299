// Stands in for UnityEngine.UI.Toggle: holds its value and raises its change event when the value changes; a toggle of a ToggleGroup turned on turns the others of the group off.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();
        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>
        /// Setting a new value raises onValueChanged. In an active group, a toggle turned on turns the
        /// others off (each raising its own event), and the last one on stays on unless the group
        /// allows switching off.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled
                    && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>An enabled toggle is one of its group (m_Group), and joining it while on turns the others off.</summary>
        private void OnEnable()
        {
            if (m_Group == null)
                return;
            m_Group.RegisterToggle(this);
            if (isOn)
                m_Group.NotifyToggleOn(this);
        }

        private void OnDisable() => m_Group?.UnregisterToggle(this);

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }
}
