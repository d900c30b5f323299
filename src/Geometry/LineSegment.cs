using UnityEngine;

namespace Geometry
{
    /// <summary>
    /// The segment between two points, from StartPoint to EndPoint.
    /// </summary>
    public struct LineSegment
    {
        public Vector2 StartPoint;
        public Vector2 EndPoint;

        public LineSegment(Vector2 start, Vector2 end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Vector2 Start
        {
            get { return StartPoint; }
            set { StartPoint = value; }
        }

        public Vector2 End
        {
            get { return EndPoint; }
            set { EndPoint = value; }
        }
    }

    /// <summary>
    /// The infinite line through two points, FirstPoint and SecondPoint.
    /// </summary>
    public struct Line
    {
        public Vector2 FirstPoint;
        public Vector2 SecondPoint;

        public Line(Vector2 first, Vector2 second)
        {
            FirstPoint = first;
            SecondPoint = second;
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
