// Stands in for UnityEngine.UI's layout components and CanvasScaler: values held; no layout is computed.
using System;

namespace UnityEngine.UI
{
    public class LayoutElement : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public abstract class LayoutGroup : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class ContentSizeFitter : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
    }

    public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour
    {
    }
}
