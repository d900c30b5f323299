namespace Rebellion.Battle
{
    /// <summary>
    /// A circle of the battle's fixed-point plane.
    /// </summary>
    public struct CircleRange
    {
        public Vector22 Center;
        public Fixed Radius;

        public bool Contains(Vector22 point)
        {
            return FixedMath.IsWithinDistance(Center, point, Radius);
        }
    }

    /// <summary>
    /// A box of the battle's fixed-point plane: centre, half extents and a rotation in radians.
    /// </summary>
    public struct AreaBounds
    {
        public Vector22 Center;
        public Fixed HalfWidth;
        public Fixed HalfHeight;
        public Fixed Angle;

        public Fixed MinX { get { return Fixed.Subtract(Center.X, HalfWidth); } }
        public Fixed MaxX { get { return Fixed.Add(Center.X, HalfWidth); } }
        public Fixed MinY { get { return Fixed.Subtract(Center.Y, HalfHeight); } }
        public Fixed MaxY { get { return Fixed.Add(Center.Y, HalfHeight); } }

        public Fixed MinHalfExtent()
        {
            return Fixed.IsLess(HalfWidth, HalfHeight) ? HalfWidth : HalfHeight;
        }

        public bool IsRotated()
        {
            return !Fixed.Equality(Angle, Fixed.Zero);
        }

        /// <summary>
        /// Tests against the unrotated box.
        /// </summary>
        public bool Contains(Vector22 point)
        {
            return Fixed.NotLess(point.X, MinX) && Fixed.NotGreater(point.X, MaxX)
                && Fixed.NotLess(point.Y, MinY) && Fixed.NotGreater(point.Y, MaxY);
        }
    }
}
