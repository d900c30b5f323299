/*
 * Represents an axis-aligned 3D box as two corner vectors, Min and Max, in double precision.
 * Constructors take scalars, per-axis bounds, double or integer vectors, or another box. Center,
 * sizes, volume and surface area are recomputed from the two corners on every read. Union returns
 * a new box and leaves this one unchanged, and the Intersects, Contains and IntersectsSegment
 * tests count points on the boundary as inside. No code here checks that Min is below Max on each
 * axis, so swapped corners give negative sizes and volume.
 */
using Common.Mathematics.LinearAlgebra;
using System;
using System.Collections.Generic;
namespace Common.Geometry.Shapes
{
    public struct BoundingBox
    {
        private Vector3d minimum;
        private Vector3d maximum;
        public Vector3d Center
        {
            get
            {
                // Midpoint of the two corners, e.g. Min (0,0,0) and Max (4,2,6) give (2,1,3).
                return Vector3d.Divide(Vector3d.Add(this.Min, this.Max), 2.0);
            }
        }
        public Vector3d Size
        {
            get
            {
                return new Vector3d(this.SizeX, this.SizeY, this.SizeZ);
            }
        }
        public double SizeX
        {
            get
            {
                return this.Max.x - this.Min.x;
            }
        }
        public double SizeY
        {
            get
            {
                return this.Max.y - this.Min.y;
            }
        }
        public double SizeZ
        {
            get
            {
                return this.Max.z - this.Min.z;
            }
        }
        public double Volume
        {
            get
            {
                // Product of the three extents; for the box above, 4 * 2 * 6 = 48.
                return (this.Max.x - this.Min.x) * (this.Max.y - this.Min.y) * (this.Max.z - this.Min.z);
            }
        }
        public double SurfaceArea
        {
            get
            {
                Vector3d a = Vector3d.Subtract(this.Max, this.Min);
                // Each of the three distinct face areas occurs twice, e.g. 2 * (4*2 + 4*6 + 2*6) =
                // 88 for the box above.
                return 2.0 * (a.x * a.y + a.x * a.z + a.y * a.z);
            }
        }
        public Vector3d Min
        {
            get
            {
                return minimum;
            }
            set
            {
                minimum = value;
            }
        }
        public Vector3d Max
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;
            }
        }
        public BoundingBox(double min, double max) : this()
        {
            this.Min = new Vector3d(min);
            this.Max = new Vector3d(max);
        }
        /// <summary>
        /// Arguments come in min/max pairs per axis (x, then y, then z), not in x, y, z order;
        /// Union passes its values in this pairing.
        /// </summary>
        public BoundingBox(double minX, double maxX, double minY, double maxY, double minZ, double maxZ) : this()
        {
            this.Min = new Vector3d(minX, minY, minZ);
            this.Max = new Vector3d(maxX, maxY, maxZ);
        }
        public BoundingBox(Vector3d min, Vector3d max) : this()
        {
            this.Min = min;
            this.Max = max;
        }
        public BoundingBox(Vector3i min, Vector3i max) : this()
        {
            // Integer corners are widened to double component by component.
            this.Min = new Vector3d(min.X, min.Y, min.Z);
            this.Max = new Vector3d(max.X, max.Y, max.Z);
        }
        public BoundingBox(BoundingBox other) : this()
        {
            this.Min = other.Min;
            this.Max = other.Max;
        }
        /// <summary>
        /// Assigns by index, so the caller's list must already hold at least eight entries. Indices
        /// 0 to 3 lie on the Min.y face and 4 to 7 on the Max.y face, with the same x/z pattern, so
        /// corner i+4 sits directly above corner i.
        /// </summary>
        public void GetCorners(IList<Vector3d> corners)
        {
            corners[0] = new Vector3d(this.Min.x, this.Min.y, this.Min.z);
            corners[1] = new Vector3d(this.Min.x, this.Min.y, this.Max.z);
            corners[2] = new Vector3d(this.Max.x, this.Min.y, this.Max.z);
            corners[3] = new Vector3d(this.Max.x, this.Min.y, this.Min.z);
            corners[4] = new Vector3d(this.Min.x, this.Max.y, this.Min.z);
            corners[5] = new Vector3d(this.Min.x, this.Max.y, this.Max.z);
            corners[6] = new Vector3d(this.Max.x, this.Max.y, this.Max.z);
            corners[7] = new Vector3d(this.Max.x, this.Max.y, this.Min.z);
        }
        /// <summary>
        /// Same corner order as the Vector3d overload, with w = 1 so a 4x4 matrix applies its
        /// translation to each point.
        /// </summary>
        public void GetCorners(IList<Vector4d> corners)
        {
            corners[0] = new Vector4d(this.Min.x, this.Min.y, this.Min.z, 1.0);
            corners[1] = new Vector4d(this.Min.x, this.Min.y, this.Max.z, 1.0);
            corners[2] = new Vector4d(this.Max.x, this.Min.y, this.Max.z, 1.0);
            corners[3] = new Vector4d(this.Max.x, this.Min.y, this.Min.z, 1.0);
            corners[4] = new Vector4d(this.Min.x, this.Max.y, this.Min.z, 1.0);
            corners[5] = new Vector4d(this.Min.x, this.Max.y, this.Max.z, 1.0);
            corners[6] = new Vector4d(this.Max.x, this.Max.y, this.Max.z, 1.0);
            corners[7] = new Vector4d(this.Max.x, this.Max.y, this.Min.z, 1.0);
        }
        /// <summary>
        /// Grows the box just enough to hold the point, e.g. the box 0..1 on every axis with point
        /// (2, -1, 0.5) gives x 0..2, y -1..1, z 0..1.
        /// </summary>
        public BoundingBox Union(Vector3d point)
        {
            return new BoundingBox(Math.Min(this.Min.x, point.x), Math.Max(this.Max.x, point.x), Math.Min(this.Min.y, point.y), Math.Max(this.Max.y, point.y), Math.Min(this.Min.z, point.z), Math.Max(this.Max.z, point.z));
        }
        public BoundingBox Union(BoundingBox other)
        {
            return new BoundingBox(Math.Min(this.Min.x, other.Min.x), Math.Max(this.Max.x, other.Max.x), Math.Min(this.Min.y, other.Min.y), Math.Max(this.Max.y, other.Max.y), Math.Min(this.Min.z, other.Min.z), Math.Max(this.Max.z, other.Max.z));
        }
        /// <summary>
        /// The boxes are disjoint only if some axis separates them. The strict comparisons mean
        /// boxes that only touch at a face, edge or corner still count as intersecting.
        /// </summary>
        public bool Intersects(BoundingBox other)
        {
            if (this.Max.x < other.Min.x || this.Min.x > other.Max.x)
            {
                return false;
            }
            if (this.Max.y < other.Min.y || this.Min.y > other.Max.y)
            {
                return false;
            }
            if (this.Max.z < other.Min.z || this.Min.z > other.Max.z)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Inclusive on every face, so a point lying exactly on Min or Max is contained.
        /// </summary>
        public bool Contains(Vector3d point)
        {
            if (point.x > this.Max.x || point.x < this.Min.x)
            {
                return false;
            }
            if (point.y > this.Max.y || point.y < this.Min.y)
            {
                return false;
            }
            if (point.z > this.Max.z || point.z < this.Min.z)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Axes where the point lies outside are clamped to the face it lies beyond. Axes where it
        /// lies inside keep the point's own coordinate, so a point in the box is its own closest point.
        /// </summary>
        public Vector3d ClosestPoint(Vector3d point)
        {
            // Each branch below assigns one component, so all three fields are set before return.
            // Example: box 0..1 and point (2, 0.5, -3) give (1, 0.5, 0).
            Vector3d result;
            if (point.x < this.Min.x)
            {
                result.x = this.Min.x;
            }
            else
            {
                if (point.x > this.Max.x)
                {
                    result.x = this.Max.x;
                }
                else
                {
                    result.x = point.x;
                }
            }
            if (point.y < this.Min.y)
            {
                result.y = this.Min.y;
            }
            else
            {
                if (point.y > this.Max.y)
                {
                    result.y = this.Max.y;
                }
                else
                {
                    result.y = point.y;
                }
            }
            if (point.z < this.Min.z)
            {
                result.z = this.Min.z;
            }
            else
            {
                if (point.z > this.Max.z)
                {
                    result.z = this.Max.z;
                }
                else
                {
                    result.z = point.z;
                }
            }
            return result;
        }
        public bool IntersectsSegment(Vector3d start, Vector3d end)
        {
            // Separating-axis test: a is half the segment vector, b the box half-extents, c the
            // segment midpoint relative to the box center, and e the absolute value of a.
            Vector3d a = Vector3d.Multiply(Vector3d.Subtract(end, start), 0.5);
            Vector3d b = Vector3d.Multiply(Vector3d.Subtract(this.Max, this.Min), 0.5);
            Vector3d c = Vector3d.Subtract(Vector3d.Add(start, a), Vector3d.Multiply(Vector3d.Add(this.Min, this.Max), 0.5));
            Vector3d e = a.Absolute;
            // The first three tests use the box face normals. Example: box 0..2 and segment
            // (3,1,1) to (5,1,1) give c.x = 3 and b.x + e.x = 2, so the segment is rejected.
            if (Math.Abs(c.x) > b.x + e.x)
            {
                return false;
            }
            if (Math.Abs(c.y) > b.y + e.y)
            {
                return false;
            }
            if (Math.Abs(c.z) > b.z + e.z)
            {
                return false;
            }
            // The last three tests use the cross products of the segment direction with each
            // coordinate axis. When the segment runs parallel to an axis, both sides of a test can
            // be close to zero, and the tolerance keeps rounding from rejecting a segment that
            // actually touches the box.
            double tolerance = 1E-12;
            if (Math.Abs(a.y * c.z - a.z * c.y) > b.y * e.z + b.z * e.y + tolerance)
            {
                return false;
            }
            if (Math.Abs(a.z * c.x - a.x * c.z) > b.z * e.x + b.x * e.z + tolerance)
            {
                return false;
            }
            if (Math.Abs(a.x * c.y - a.y * c.x) > b.x * e.y + b.y * e.x + tolerance)
            {
                return false;
            }
            return true;
        }
    }
}
