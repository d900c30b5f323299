// Stand-in for DOTween (DG.Tweening): namespaces that src imports without using any of their types.
namespace DG.Tweening.Core.Enums
{
    internal static class NamespaceMarker { }
}

namespace DG.Tweening.Plugins
{
    internal static class NamespaceMarker { }
}

namespace DG.Tweening.Plugins.Core
{
    internal static class NamespaceMarker { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    internal static class NamespaceMarker { }
}

namespace DG.Tweening.Plugins.Options
{
    internal static class NamespaceMarker { }
}
