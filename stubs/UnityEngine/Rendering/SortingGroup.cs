// Stands in for UnityEngine.Rendering's SortingGroup: sorting values held.
using System;

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
    }
}
