// Stands in for UnityEngine.UI.ToggleGroup: the toggles that name it as their group, of which one at most is on (one always, unless it allows switching off).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [System.NonSerialized] private List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff => m_AllowSwitchOff;

        /// <summary>Turns every other toggle of the group off, each raising its change event.</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in m_Toggles.ToList())
                if (other != toggle)
                    other.isOn = false;
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
                m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);

        /// <summary>At start a group that does not allow switching off has one toggle on: the first, when none is.</summary>
        private void Start()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
                m_Toggles[0].isOn = true;
        }
    }
}
