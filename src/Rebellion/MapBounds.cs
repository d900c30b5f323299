using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Bounds of a tilemap: the world rect and the cell rect.
    /// </summary>
    public struct MapBounds
    {
        public Rect WorldRect;
        public GridRect CellRect;
    }
}
