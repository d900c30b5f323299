// Stands in for UnityEngine.UI's controls (Selectable, Button, Toggle, Slider, ScrollRect, InputField, Dropdown): values and events held; no input arrives but what the code sends.
using System;

namespace UnityEngine.UI
{
    public class Selectable : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
    }

    public class ToggleGroup : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public class Slider : Selectable
    {
    }

    public class ScrollRect : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public class InputField : Selectable
    {
    }

    public class Dropdown : Selectable
    {
    }
}
