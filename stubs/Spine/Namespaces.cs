// Stand-in for the Spine Unity runtime: namespaces that src imports without using any of their types.
namespace Spine.Unity.Examples
{
    internal static class NamespaceMarker { }
}
