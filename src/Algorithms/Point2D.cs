/*
 * A grid cell compared field by field, so two cells with the same X and Y are equal and can stand
 * for one another as dictionary or set keys; == and != both go through Equals(Point2D).
 */
using System;

namespace Algorithms
{
    /// <summary>
    /// A cell of a grid, by column X and row Y.
    /// </summary>
    public struct Point2D : IEquatable<Point2D>
    {
        public int X;
        public int Y;

        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(Point2D other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Point2D other && Equals(other);

        /// <summary>
        /// Multiplication binds tighter than ^, so this is (X * 397) ^ Y; equal cells always hash
        /// alike.
        /// </summary>
        public override int GetHashCode() => X * 397 ^ Y;

        public static bool operator ==(Point2D a, Point2D b) => a.Equals(b);

        public static bool operator !=(Point2D a, Point2D b) => !a.Equals(b);

        public override string ToString() => "(" + X + ", " + Y + ")";
    }
}
