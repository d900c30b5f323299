// Stands in for UnityEngine.UI's graphics (Graphic, Image, RawImage, Text, mesh effects): values held, nothing drawn.
using System;

namespace UnityEngine.UI
{
    public abstract class Graphic : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
    }

    public class Text : MaskableGraphic
    {
    }

    public abstract class BaseMeshEffect : UnityEngine.EventSystems.UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
    }

    public class Outline : Shadow
    {
    }

    public class VertexHelper : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Mask : UnityEngine.EventSystems.UIBehaviour
    {
    }
}
