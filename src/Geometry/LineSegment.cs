using UnityEngine;

namespace Geometry
{
    /// <summary>
    /// The segment between two points; AHPIGLGFECM is its start and JFCOFMLFCBC its end.
    /// </summary>
    public struct LineSegment
    {
        public Vector2 AHPIGLGFECM;
        public Vector2 JFCOFMLFCBC;

        public LineSegment(Vector2 start, Vector2 end)
        {
            AHPIGLGFECM = start;
            JFCOFMLFCBC = end;
        }

        public Vector2 Start
        {
            get { return AHPIGLGFECM; }
            set { AHPIGLGFECM = value; }
        }

        public Vector2 End
        {
            get { return JFCOFMLFCBC; }
            set { JFCOFMLFCBC = value; }
        }
    }

    /// <summary>
    /// The infinite line through two points, AHPIGLGFECM and JFCOFMLFCBC.
    /// </summary>
    public struct Line
    {
        public Vector2 AHPIGLGFECM;
        public Vector2 JFCOFMLFCBC;

        public Line(Vector2 first, Vector2 second)
        {
            AHPIGLGFECM = first;
            JFCOFMLFCBC = second;
        }
    }

    /// <summary>
    /// The closest point found to a query point, and the offset from the query point to it.
    /// </summary>
    public struct ClosestPointResult
    {
        public Vector2 Point;
        public Vector2 Offset;

        public ClosestPointResult(Vector2 point, Vector2 offset)
        {
            Point = point;
            Offset = offset;
        }

        public Vector2 offset => Offset;

        /// <summary>The unit direction from the query point to the closest point.</summary>
        public Vector2 Normal => Offset.normalized;
    }
}
