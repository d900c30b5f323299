/*
 * Integer rectangle on the grid with inclusive min and max bounds, used for point, containment and
 * overlap tests.
 */
using Algorithms;
using UnityEngine;

namespace Rebellion
{
    public struct GridRect
    {
        /// <summary>
        /// Bounds are inclusive, so MinX 2 and MaxX 5 give Width 4.
        /// </summary>
        public int Width => MaxX - MinX + 1;
        public int Height => MaxY - MinY + 1;
        /// <summary>
        /// Measured from the rect's own corner rather than in grid coordinates: Width 4 and Height
        /// 3 give (2, 1) whatever MinX and MinY are.
        /// </summary>
        public Point2D Center => new Point2D(Width / 2, Height / 2);

        public int MinX;
        public int MinY;
        public int MaxX;
        public int MaxY;

        public GridRect(int minX, int maxX, int minY, int maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public bool Contains(int x, int y)
        {
            return !(x < MinX || x > MaxX || y < MinY ||
                     y > MaxY);
        }

        public bool Contains(Point2D point)
        {
            return Contains(point.X, point.Y);
        }

        public bool Contains(GridRect other)
        {
            return !(other.MinX < MinX || other.MaxX > MaxX ||
                     other.MinY < MinY || other.MaxY > MaxY);
        }

        /// <summary>
        /// On each axis, subtracts half the summed sizes from the center distance; overlap is
        /// reported only when both results are -1 or less. Example: X ranges 0..3 and 2..5 give
        /// centers 1 and 3.5, so 2.5 - 4 = -1.5.
        /// </summary>
        public bool Overlaps(GridRect other)
        {
            var gap =
                Mathf.Abs((MinX + MaxX) / 2 -
                          (other.MinX + other.MaxX) / 2f) -
                (Width + other.Width) / 2;

            var gap2 = Mathf.Abs((MinY + MaxY) / 2 -
                                 (other.MinY + other.MaxY) / 2f) -
                       (Height + other.Height) / 2;

            if (gap > -1 || gap2 > -1)
                return false;

            return true;
        }
    }
}
