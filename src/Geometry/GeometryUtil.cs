/*
 * Provides geometry helpers: closest-point queries on bounds, rectangles and segments,
 * intersection tests between lines, segments and rectangles, a weighted random index pick, and
 * float comparisons with a fixed 0.00001 absolute tolerance. The 2D closest-point queries funnel
 * into ClosestPointOnSegment, and the intersection tests build on IntersectLines with bounding-box
 * checks layered on top. Intersection methods share one convention: 0 means no contact, 1 means a
 * single point in points, and -1 means collinear inputs, with points holding two points that bound
 * the shared line or overlap.
 */
using UnityEngine;
using Type = System.Type;

namespace Geometry
{
    public static class GeometryUtil
    {

        /// <summary>
        /// Get the point in a Bounds object closest to a given vector3 position. 
        /// </summary>
        public static ClosestPointResult ClosestPoint(Vector3 point, Bounds bounds)
        {
            // Each result pairs the closest point with the offset from the query point to it,
            // computed as closest minus point, so the offset is zero when the point already lies
            // inside the shape.
            Vector3 closest = bounds.ClosestPoint(point);
            return new ClosestPointResult(closest, closest - point);
        }

        public static ClosestPointResult ClosestPoint(Vector2 point, Rect rect)
        {
            Vector2 closest = ClosestPointOnRect(rect, point);
            return new ClosestPointResult(closest, closest - point);
        }

        public static ClosestPointResult ClosestPoint(Vector2 point, params LineSegment[] segments)
        {
            Vector2 closest = ClosestPointOnSegments(point, segments);
            return new ClosestPointResult(closest, closest - point);
        }

        public static ClosestPointResult ClosestPoint(LineSegment segment, Vector2 point)
        {
            return ClosestPoint(segment.StartPoint, segment.EndPoint, point);
        }

        public static ClosestPointResult ClosestPoint(Vector2 a, Vector2 b, Vector2 point)
        {
            Vector2 closest = ClosestPointOnSegment(a, b, point);
            return new ClosestPointResult(closest, closest - point);
        }

        public static Vector2 ClosestPointOnSegment(LineSegment segment, Vector2 point)
        {
            return ClosestPointOnSegment(segment.StartPoint, segment.EndPoint, point);
        }

        /// <summary>
        /// Projects point onto the segment with dot products: pn1 projects point-a onto the
        /// direction p and pn2 projects point-b. Example: a (0,0), b (2,0) and point (1,3) give p
        /// (2,0), pn1 2 and pn2 -2, so the result is a + 2*(2,0)/4 = (1,0).
        /// </summary>
        public static Vector2 ClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 point)
        {
            Vector2 p = b - a;
            Vector2 n1 = point - a;
            Vector2 n2 = point - b;

            float pn1 = p.x * n1.x + p.y * n1.y;
            float pn2 = p.x * n2.x + p.y * n2.y;

            // A pn1 not above zero means the projection falls at or before a. A zero-length
            // segment gives pn1 0 and returns a before any division by p.sqrMagnitude. A pn2 at or
            // above zero means the projection is at or past b.
            if (GreaterThan(pn1, 0))
            {
                if (GreaterOrEqual(pn2, 0))
                {
                    return b;
                }
                else
                {
                    return a + pn1 * p / p.sqrMagnitude;
                }
            }
            else
            {
                return a;
            }

        }

        /// <summary>
        /// A point inside the rect is returned unchanged. Otherwise the point is projected onto
        /// each edge and the projection with the smallest squared distance wins, with ties keeping
        /// the earlier edge in the order bottom, left, right, top.
        /// </summary>
        public static Vector2 ClosestPointOnRect(this Rect rect, Vector2 point)
        {
            if (rect.Contains(point))
            {
                return point;
            }

            Vector2 p1 = rect.min;
            Vector2 p2 = new Vector2(rect.xMax, rect.yMin);
            Vector2 p3 = new Vector2(rect.xMin, rect.yMax);

            Vector2 p4 = rect.max;

            var points = new Vector2[4];
            var distances = new float[4];

            points[0] = ClosestPointOnSegment(p1, p2, point);
            distances[0] = Vector2.SqrMagnitude(point - points[0]);

            points[1] = ClosestPointOnSegment(p1, p3, point);
            distances[1] = Vector2.SqrMagnitude(point - points[1]);

            points[2] = ClosestPointOnSegment(p2, p4, point);
            distances[2] = Vector2.SqrMagnitude(point - points[2]);

            points[3] = ClosestPointOnSegment(p3, p4, point);
            distances[3] = Vector2.SqrMagnitude(point - points[3]);

            var closest = 0;
            for (int i = 1; i < 4; i++)
            {
                if (distances[i] < distances[closest])
                {
                    closest = i;
                }
            }

            return points[closest];
        }

        /// <summary>
        /// Ties keep the first segment. An empty array has no element 0, so the final index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static Vector2 ClosestPointOnSegments(Vector2 point, params LineSegment[] segments)
        {
            var count = segments.Length;
            var points = new Vector2[count];
            var distances = new float[count];

            for (int i = 0; i < count; i++)
            {
                points[i] = ClosestPointOnSegment(segments[i], point);
                distances[i] = Vector2.SqrMagnitude(point - points[i]);
            }


            int closest = 0;
            for (int i = 1; i < count; i++)
            {
                if (distances[i] < distances[closest])
                {
                    closest = i;
                }
            }

            return points[closest];
        }

        /// <summary>
        /// Uses only x and y of the bounds' min and size, so z is dropped.
        /// </summary>
        public static Rect ToRect(this Bounds bounds)
        {
            return new Rect(bounds.min, bounds.size);
        }

        public static void MinMax(float a, float b, out float min, out float max)
        {
            if (a < b)
            {
                min = a;
                max = b;
            }
            else
            {
                min = b;
                max = a;
            }
        }

        /// <summary>
        /// Returns 1 with one point, or 0 with null points for distinct parallel lines. For the
        /// same line it returns -1, with points holding line1's FirstPoint and SecondPoint.
        /// </summary>
        public static int IntersectLines(Line line1, Line line2, out Vector2[] points)
        {
            // v1 and v2 are direction vectors whose 2D cross product is zero when they are
            // parallel; the check uses the absolute tolerance, so very short direction vectors can
            // count as parallel.
            var v1 = line1.SecondPoint - line1.FirstPoint;
            var v2 = line2.SecondPoint - line2.FirstPoint;

            if (ApproximatelyEqual(v1.x * v2.y - v1.y * v2.x, 0))
            {
                // Parallel lines coincide only if line2.SecondPoint lies on line1, tested by
                // crossing v1 with the vector from line1.FirstPoint to that point.
                var v01 = line2.SecondPoint - line1.FirstPoint;
                if (ApproximatelyEqual(v1.x * v01.y - v1.y * v01.x, 0))
                {
                    points = new Vector2[] { line1.FirstPoint, line1.SecondPoint };
                    return -1;
                }
                else
                {
                    points = null;
                    return 0;
                }
            }
            else
            {
                // The axis-aligned branches avoid dividing by a zero slope component: for a
                // vertical line x is fixed and y is read off the other line, and for a horizontal
                // line y is fixed and x is read off the other line.
                if (ApproximatelyEqual(v1.x, 0))
                {
                    var p = new Vector2(line1.FirstPoint.x, line2.FirstPoint.y - (v2.y * (line2.FirstPoint.x - line1.FirstPoint.x)) / v2.x);
                    points = new Vector2[] { p };
                }
                else if (ApproximatelyEqual(v1.y, 0))
                {
                    var p = new Vector2(line2.FirstPoint.x - (v2.x * (line2.FirstPoint.y - line1.FirstPoint.y)) / v2.y, line1.FirstPoint.y);
                    points = new Vector2[] { p };
                }
                else if (ApproximatelyEqual(v2.x, 0))
                {
                    var p = new Vector2(line2.FirstPoint.x, line1.FirstPoint.y - (v1.y * (line1.FirstPoint.x - line2.FirstPoint.x)) / v1.x);
                    points = new Vector2[] { p };
                }
                else if (ApproximatelyEqual(v2.y, 0))
                {
                    var p = new Vector2(line1.FirstPoint.x - (v1.x * (line1.FirstPoint.y - line2.FirstPoint.y)) / v1.y, line2.FirstPoint.y);
                    points = new Vector2[] { p };
                }
                else
                {
                    // Slope-intercept form. Example: line1 (0,0)-(1,1) and line2 (0,1)-(1,0) give
                    // slope1 1, slope2 -1 and intercept1 0, so p_x = (1 - 0 - 0) / 2 = 0.5 and p_y
                    // = 0.5.
                    float slope1 = v1.y / v1.x;
                    float slope2 = v2.y / v2.x;

                    float intercept1 = line1.FirstPoint.y - slope1 * line1.FirstPoint.x;
                    float p_x = (line2.FirstPoint.y - slope2 * line2.FirstPoint.x - intercept1) / (slope1 - slope2);
                    float p_y = slope1 * p_x + intercept1;

                    var p = new Vector2(p_x, p_y);

                    points = new Vector2[] { p };
                }
                return 1;
            }

        }

        /// <summary>
        /// A single hit already lies on the segment's line, so testing it against the segment's
        /// bounding box, with tolerance, decides whether it lies on the segment. When the hit falls
        /// outside, 0 is returned but points still holds that off-segment point.
        /// </summary>
        public static int IntersectLineSegment(Line line, LineSegment segment, out Vector2[] points)
        {
            var segmentLine = new Line(segment.StartPoint, segment.EndPoint);
            var t = IntersectLines(line, segmentLine, out points);
            if (t == 0) { return t; }
            if (t == 1)
            {
                MinMax(segment.StartPoint.x, segment.EndPoint.x, out float x_min_min, out float x_max_max);
                MinMax(segment.StartPoint.y, segment.EndPoint.y, out float y_min_min, out float y_max_max);

                var p = points[0];

                if (GreaterOrEqual(p.x, x_min_min) && LessOrEqual(p.x, x_max_max) && GreaterOrEqual(p.y, y_min_min) && LessOrEqual(p.y, y_max_max))
                {
                    return t;
                }

                return 0;
            }
            else
            {
                // The whole segment lies on the line, so its endpoints replace the line points
                // from IntersectLines.
                points = new Vector2[] { segment.StartPoint, segment.EndPoint };
                return -1;
            }

        }

        /// <summary>
        /// Segments whose bounding boxes are apart by more than the tolerance return 0 with points
        /// null. A single line hit must then lie inside both boxes; if it does not, 0 is returned
        /// with points still set.
        /// </summary>
        public static int IntersectSegments(LineSegment segment1, LineSegment segment2, out Vector2[] points)
        {
            MinMax(segment1.StartPoint.x, segment1.EndPoint.x, out float b_x_min, out float b_x_max);
            MinMax(segment1.StartPoint.y, segment1.EndPoint.y, out float b_y_min, out float b_y_max);

            MinMax(segment2.StartPoint.x, segment2.EndPoint.x, out float e_x_min, out float e_x_max);
            MinMax(segment2.StartPoint.y, segment2.EndPoint.y, out float e_y_min, out float e_y_max);


            if (GreaterThan(b_x_min, e_x_max) || GreaterThan(e_x_min, b_x_max) || GreaterThan(b_y_min, e_y_max) || GreaterThan(e_y_min, b_y_max))
            {
                points = null;
                return 0;
            }
            else
            {
                var l1 = new Line(segment1.StartPoint, segment1.EndPoint);
                var l2 = new Line(segment2.StartPoint, segment2.EndPoint);

                var result = IntersectLines(l1, l2, out points);
                if (result == 0) { return result; }
                if (result == 1)
                {
                    var p = points[0];

                    if (LessThan(p.x, b_x_min) || GreaterThan(p.x, b_x_max) ||
                        LessThan(p.y, b_y_min) || GreaterThan(p.y, b_y_max) ||
                        LessThan(p.x, e_x_min) || GreaterThan(p.x, e_x_max) ||
                        LessThan(p.y, e_y_min) || GreaterThan(p.y, e_y_max))
                    {
                        result = 0;
                    }


                    return result;

                }
                else
                {
                    // The four endpoints are sorted along x, or along y when segment1 is vertical,
                    // and the middle two bound the overlap. Example: (0,0)-(1,1) and (-1,-1)-(2,2)
                    // return -1 with (0,0) and (1,1); end-to-end (0,0)-(1,0) and (1,0)-(2,0) have
                    // equal middle x and return 1 with (1,0).
                    var direction = segment1.EndPoint - segment1.StartPoint;
                    var ends = new Vector2[]
                    {
                        segment1.StartPoint,segment1.EndPoint,
                        segment2.StartPoint,segment2.EndPoint
                    };

                    if (ApproximatelyEqual(direction.x, 0))
                    {
                        System.Array.Sort(ends, (v1, v2) => { if (v1.y < v2.y) { return -1; } else { return 1; } });
                        if (ApproximatelyEqual(ends[1].y, ends[2].y))
                        {
                            result = 1; points = new Vector2[] { ends[1] };
                        }
                        else
                        {
                            result = -1; points = new Vector2[] { ends[1], ends[2] };
                        }
                    }
                    else
                    {
                        System.Array.Sort(ends, (v1, v2) => { if (v1.x < v2.x) { return -1; } else { return 1; } });
                        if (ApproximatelyEqual(ends[1].x, ends[2].x))
                        {
                            result = 1; points = new Vector2[] { ends[1] };
                        }
                        else
                        {
                            result = -1; points = new Vector2[] { ends[1], ends[2] };
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Edges run bottom, right, top, left from rect.position. A collinear overlap with any edge
        /// returns -1 at once. Each single-point hit overwrites points, so a segment crossing two
        /// edges reports only the later edge's hit, and a segment wholly inside the rect returns 0
        /// with points null.
        /// </summary>
        public static int IntersectRect(Rect rect, LineSegment segment, out Vector2[] points)
        {
            Vector2 p1 = rect.position;
            Vector2 p2 = new Vector2(rect.xMax, rect.yMin);
            Vector2 p3 = new Vector2(rect.xMax, rect.yMax);
            Vector2 p4 = new Vector2(rect.xMin, rect.yMax);

            var edges = new LineSegment[]
            {
                new LineSegment(p1, p2), new LineSegment(p2, p3),
                new LineSegment(p3, p4), new LineSegment(p4,p1)
            };

            var result = 0;
            points = null;
            for (int i = 0; i < edges.Length; i++)
            {
                var t = IntersectSegments(segment, edges[i], out Vector2[] edgePoints);
                if (t == -1) { points = edgePoints; return t; }
                if (t == 1) { points = edgePoints; result = t; }
            }

            return result;
        }

        /// <summary>
        /// Returns an index with probability proportional to its weight, or -1 for an empty array.
        /// An entry of weight 0 is never picked by the scan, because its running share equals the
        /// previous one.
        /// </summary>
        public static int PickWeightedIndex(params float[] weights)
        {
            var i = -1;
            if (weights.Length != 0)
            {
                var sum = 0.0f;
                var cumulativeShares = new float[weights.Length];
                for (int j = 0; j < weights.Length; j++) { sum += weights[j]; }
                cumulativeShares[0] = weights[0] / sum;
                // cumulativeShares holds running shares. Example: weights {1, 3} give sum 4 and
                // cumulativeShares {0.25, 1.0}, so r below 0.25 picks 0 and any other r below 1.0
                // picks 1.
                for (int j = 1; j < weights.Length; j++) { cumulativeShares[j] = cumulativeShares[j - 1] + weights[j] / sum; }

                // Unity's float Random.Range includes both ends, so r can be 1.0, and float
                // rounding can leave the last running share just under 1.
                var r = UnityEngine.Random.Range(0.0f, 1.0f);

                // If no entry exceeds r, the last positive weight is picked. All-zero weights leave
                // i at -1, because 0/0 is NaN and every comparison with NaN is false.
                for (int j = 0; j < cumulativeShares.Length; j++)
                {
                    if (r < cumulativeShares[j])
                    {
                        i = j;
                        break;
                    }
                }

                if (i == -1 && sum > 0)
                {
                    for (int j = weights.Length - 1; j >= 0; j--)
                    {
                        if (weights[j] > 0) { i = j; break; }
                    }
                }

            }
            return i;
        }

        /// <summary>
        /// The tolerance is absolute, so at large magnitudes, where neighbouring floats differ by
        /// more than 0.00001, only exact equality passes.
        /// </summary>
        public static bool ApproximatelyEqual(float a, float b)
        {
            var diff = a - b;
            if (diff < -0.00001 || diff > 0.00001)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when a exceeds b by more than the tolerance; GreaterThan(1.000005f, 1f) is
        /// false.
        /// </summary>
        public static bool GreaterThan(float a, float b)
        {
            if (ApproximatelyEqual(a, b) || a < b) { return false; }
            return true;
        }

        /// <summary>
        /// The or-equal forms negate the strict ones, so values within the tolerance count as
        /// equal; GreaterOrEqual(0.999995f, 1f) is true.
        /// </summary>
        public static bool GreaterOrEqual(float a, float b)
        {
            return !LessThan(a, b);
        }

        public static bool LessThan(float a, float b)
        {
            if (ApproximatelyEqual(a, b) || a > b) { return false; }
            return true;
        }

        public static bool LessOrEqual(float a, float b)
        {
            return !GreaterThan(a, b);
        }

        /// <summary>
        /// Logs Unity's Bounds.ClosestPoint beside this class's Rect result for the same box, then
        /// IntersectSegments results for seven pairs. Pairs returning 0 log nothing, and overlaps
        /// log both ends with l: and r: prefixes.
        /// </summary>
        public static void RunDemo()
        {
            Bounds bounds = new Bounds(new Vector3(1.2342f, 2.56f, 0.0f), new Vector3(2, 1, 0));
            Vector3 point = new Vector3(10, 10);
            Vector3 closestPoint = bounds.ClosestPoint(point);


            // The Vector3 point converts implicitly to Vector2 for the Rect overload.
            var result = ClosestPoint(point, new Rect(bounds.min, bounds.size));


            Debug.Log(closestPoint);
            Debug.Log(result);



            // The unit square's diagonals cross once, at (0.5, 0.5).
            var s1 = new LineSegment(Vector2.up, Vector2.right);
            var s2 = new LineSegment(Vector2.zero, Vector2.one);
            if (IntersectSegments(s1, s2, out Vector2[] points) != 0 && points != null)
            {
                if (points.Length > 1)
                {
                    Debug.Log("l:" + points[0]);
                    Debug.Log("r:" + points[1]);
                }
                else
                {
                    Debug.Log(points[0]);
                }
            }


            // These meet at (0,0) through the horizontal-line branch.
            s1 = new LineSegment(Vector2.zero, Vector2.right);
            s2 = new LineSegment(Vector2.zero, Vector2.up);
            if (IntersectSegments(s1, s2, out points) != 0 && points != null)
            {
                if (points.Length > 1)
                {
                    Debug.Log("l:" + points[0]);
                    Debug.Log("r:" + points[1]);
                }
                else
                {
                    Debug.Log(points[0]);
                }
            }


            // These meet only at the shared end (1,0).
            s1 = new LineSegment(Vector2.zero, Vector2.right);
            s2 = new LineSegment(Vector2.up, Vector2.right);
            if (IntersectSegments(s1, s2, out points) != 0 && points != null)
            {
                if (points.Length > 1)
                {
                    Debug.Log("l:" + points[0]);
                    Debug.Log("r:" + points[1]);
                }
                else
                {
                    Debug.Log(points[0]);
                }
            }


            // Parallel segments one unit apart fail the bounding-box test.
            s1 = new LineSegment(Vector2.zero, Vector2.right);
            s2 = new LineSegment(Vector2.up, Vector2.one);
            if (IntersectSegments(s1, s2, out points) != 0 && points != null)
            {
                if (points.Length > 1)
                {
                    Debug.Log("l:" + points[0]);
                    Debug.Log("r:" + points[1]);
                }
                else
                {
                    Debug.Log(points[0]);
                }
            }

            // A collinear overlap from (0,0) to (1,1).
            s1 = new LineSegment(Vector2.zero, Vector2.one);
            s2 = new LineSegment(-Vector2.one, Vector2.one * 2);
            if (IntersectSegments(s1, s2, out points) != 0 && points != null)
            {
                if (points.Length > 1)
                {
                    Debug.Log("l:" + points[0]);
                    Debug.Log("r:" + points[1]);
                }
                else
                {
                    Debug.Log(points[0]);
                }
            }


            // Collinear but disjoint, so the bounding-box test returns 0.
            s1 = new LineSegment(Vector2.zero, Vector2.one);
            s2 = new LineSegment(-Vector2.one * 2, -Vector2.one);
            if (IntersectSegments(s1, s2, out points) != 0 && points != null)
            {
                if (points.Length > 1)
                {
                    Debug.Log("l:" + points[0]);
                    Debug.Log("r:" + points[1]);
                }
                else
                {
                    Debug.Log(points[0]);
                }
            }


            // A partial overlap from (0.5,0.5) to (1,1).
            s1 = new LineSegment(Vector2.zero, Vector2.one);
            s2 = new LineSegment(new Vector2(0.5f, 0.5f), new Vector2(2, 2));
            if (IntersectSegments(s1, s2, out points) != 0 && points != null)
            {
                if (points.Length > 1)
                {
                    Debug.Log("l:" + points[0]);
                    Debug.Log("r:" + points[1]);
                }
                else
                {
                    Debug.Log(points[0]);
                }
            }

        }
    }




}
