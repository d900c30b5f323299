// Stands in for UnityEngine.UI's controls (Selectable, Button, Slider, ScrollRect, InputField, Dropdown): values and events held; a value set in code raises its change event, and no input arrives but what the code sends.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Slider : Selectable
    {
        private float value_;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => value_;
            set
            {
                // Unity clamps the value to minValue..maxValue (0..1 by default) and rounds it
                // when wholeNumbers is set. This setter stores any value, so 5 stays 5.
                if (value_ == value)
                    return;
                value_ = value;
                onValueChanged.Invoke(value);
            }
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
    }

    public class InputField : Selectable
    {
        private string text_ = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onValueChanged { get; set; } = new SubmitEvent();

        public string text
        {
            get => text_;
            set
            {
                string next = value ?? "";
                if (text_ == next)
                    return;
                text_ = next;
                onValueChanged.Invoke(next);
            }
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        private int value_;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => value_;
            set
            {
                int clamped = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (value_ == clamped)
                    return;
                value_ = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);
        public void ClearOptions()
        {
            options.Clear();
            value_ = 0;
        }

        public void RefreshShownValue()
        {
        }

        /// <summary>The list is made from a template set in the editor; there is none, so nothing is shown.</summary>
        public void Show()
        {
        }

        public void Hide()
        {
        }

        /// <summary>The shown list: a copy of the template on a canvas of its own.</summary>
        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            GameObject list = Instantiate(template);
            if (list.GetComponent<Canvas>() == null)
                list.AddComponent<Canvas>();
            return list;
        }

        /// <summary>The full-screen catcher behind the shown list.</summary>
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = new GameObject("Blocker");
            if (rootCanvas != null)
                blocker.transform.SetParent(rootCanvas.transform, false);
            blocker.AddComponent<Canvas>();
            return blocker;
        }

        /// <summary>
        /// A click does nothing in this stub; in Unity it opens the list by calling Show.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
        }

        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }
    }
}
