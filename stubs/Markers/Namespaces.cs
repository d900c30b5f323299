// Stand-ins for outside libraries that src imports (using) without naming any of their types: the namespaces alone.
namespace Bear.Logger
{
    /// <summary>
    /// Holds no members; it only makes the namespace exist so that a using of it compiles, and none
    /// of the library's types are here.
    /// </summary>
    internal static class NamespaceMarker { }
}

namespace CjLib
{
    internal static class NamespaceMarker { }
}

namespace Doozy.Engine.UI
{
    internal static class NamespaceMarker { }
}

namespace Dralavo
{
    internal static class NamespaceMarker { }
}

namespace FreeTools
{
    internal static class NamespaceMarker { }
}

namespace PathologicalGames
{
    internal static class NamespaceMarker { }
}

namespace SUIFW
{
    internal static class NamespaceMarker { }
}

namespace RSG
{
    internal static class NamespaceMarker { }
}

namespace Lanlezo.Util
{
    internal static class NamespaceMarker { }
}

namespace Lanritec.Sdk.Extentions
{
    internal static class NamespaceMarker { }
}

namespace TapTapPlatform.Demo
{
    internal static class NamespaceMarker { }
}

namespace TapTapPlatform.Toast
{
    internal static class NamespaceMarker { }
}

namespace TapTapPlatform.User
{
    internal static class NamespaceMarker { }
}

namespace Unity
{
    internal static class NamespaceMarker { }
}

namespace UnityEditor
{
    internal static class NamespaceMarker { }
}

namespace CoreSystem.UI
{
    internal static class NamespaceMarker { }
}

namespace DanmakuStoryJumpLevel.Utils
{
    internal static class NamespaceMarker { }
}
