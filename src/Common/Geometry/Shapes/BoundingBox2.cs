/*
 * Holds an axis-aligned box as a min and max corner and derives its center, size, volume and
 * surface area from them on every read. Constructors fill the corners from scalars, separate
 * coordinates, float or integer vectors, or another box. Queries test a point, box or segment
 * against the corners axis by axis, and Union returns a new box grown to cover a point or box. No
 * method reorders or checks the corners, so results assume Min is not greater than Max on any
 * axis.
 */
using System.Collections.Generic;
using Common.Mathematics.LinearAlgebra;

namespace Common.Geometry.Shapes
{
    /// <summary>
    /// 轴对齐包围盒
    /// </summary>
    public struct BoundingBox2
    {
        private Vector32 min;//最小点
        private Vector32 max;//最大点

        //包围盒的中心点
        public Vector32 Center => Vector32.Divide(Vector32.Add(Min, Max), 2.0f);

        //包围盒的尺寸
        public Vector32 Size => new Vector32(SizeX, SizeY, SizeZ);

        //包围盒x方向尺寸
        public float SizeX => (Max.X - Min.X);

        //包围盒y方向尺寸
        public float SizeY => (Max.Y - Min.Y);

        //包围盒z方向尺寸
        public float SizeZ => (Max.Z - Min.Z);

        //AABB体积
        public float Volume => (Max.X - Min.X) * (Max.Y - Min.Y) * (Max.Z - Min.Z);

        //AABB封面积
        public float SurfaceArea
        {
            // Sums the three distinct face areas and doubles the total, since opposite faces are
            // equal. For example, Min (0,0,0) and Max (2,3,4) give 2*(6+8+12)=52.
            get
            {
                Vector32 extent = Vector32.Subtract(Max, Min);
                return 2 * (extent.X * extent.Y + extent.X * extent.Z + extent.Y * extent.Z);
            }
        }

        //最小点
        public Vector32 Min
        {
            get { return min; }
            set { min = value; }
        }

        //最大点
        public Vector32 Max
        {
            get { return max; }
            set { max = value; }
        }

        public BoundingBox2(float min, float max)
        {
            // A struct constructor must assign every field before it can call the Min and Max
            // setters on this, so both fields are zeroed first and then overwritten.
            this.min = default(Vector32);
            this.max = default(Vector32);
            Min = new Vector32(min);
            Max = new Vector32(max);
        }

        public BoundingBox2(float minX, float maxX, float minY, float maxY, float minZ,
            float maxZ)
        {
            min = default(Vector32);
            max = default(Vector32);
            Min = new Vector32(minX, minY, minZ);
            Max = new Vector32(maxX, maxY, maxZ);
        }

        public BoundingBox2(Vector32 min, Vector32 max)
        {
            this.min = default(Vector32);
            this.max = default(Vector32);
            Min = min;
            Max = max;
        }

        public BoundingBox2(Vector3i min, Vector3i max)
        {
            this.min = default(Vector32);
            this.max = default(Vector32);
            // Integer coordinates are widened to float, and values larger than 2^24 in magnitude
            // may not be represented exactly.
            Min = new Vector32((float)min.X, (float)min.Y,
                (float)min.Z);
            Max = new Vector32((float)max.X, (float)max.Y,
                (float)max.Z);
        }

        public BoundingBox2(BoundingBox2 other)
        {
            min = default(Vector32);
            max = default(Vector32);
            Min = other.Min;
            Max = other.Max;
        }

        //包围盒的8个顶点
        public void GetCorners(IList<Vector32> corners)
        {
            // The list must already hold at least eight slots, because corners are written by
            // index rather than added. Entries 0 to 3 lie on the Min.Y face, and entries 4 to 7
            // repeat the same X and Z pattern on the Max.Y face.
            corners[0] = new Vector32(Min.X, Min.Y, Min.Z);
            corners[1] = new Vector32(Min.X, Min.Y, Max.Z);
            corners[2] = new Vector32(Max.X, Min.Y, Max.Z);
            corners[3] = new Vector32(Max.X, Min.Y, Min.Z);

            corners[4] = new Vector32(Min.X, Max.Y, Min.Z);
            corners[5] = new Vector32(Min.X, Max.Y, Max.Z);
            corners[6] = new Vector32(Max.X, Max.Y, Max.Z);
            corners[7] = new Vector32(Max.X, Max.Y, Min.Z);
        }

        //包围盒的8个顶点
        public void GetCorners(IList<Vector42> corners)
        {
            // W is set to 1 so that each corner acts as a homogeneous point and picks up
            // translation when multiplied by a 4x4 matrix.
            corners[0] = new Vector42(Min.X, Min.Y, Min.Z, 1f);
            corners[1] = new Vector42(Min.X, Min.Y, Max.Z, 1f);
            corners[2] = new Vector42(Max.X, Min.Y, Max.Z, 1f);
            corners[3] = new Vector42(Max.X, Min.Y, Min.Z, 1f);

            corners[4] = new Vector42(Min.X, Max.Y, Min.Z, 1f);
            corners[5] = new Vector42(Min.X, Max.Y, Max.Z, 1f);
            corners[6] = new Vector42(Max.X, Max.Y, Max.Z, 1f);
            corners[7] = new Vector42(Max.X, Max.Y, Min.Z, 1f);
        }

        public BoundingBox Union(Vector32 point)
        {
            // Each axis keeps the smaller minimum and the larger maximum, so a point already
            // inside the box leaves it unchanged. For example, Min (0,0,0), Max (1,1,1) and point
            // (3,-1,0.5) give a box from (0,-1,0) to (3,1,1).
            return new BoundingBox(System.Math.Min(Min.X, point.X),
                System.Math.Max(Max.X, point.X),
                System.Math.Min(Min.Y, point.Y),
                System.Math.Max(Max.Y, point.Y),
                System.Math.Min(Min.Z, point.Z),
                System.Math.Max(Max.Z, point.Z));
        }

        public BoundingBox Union(BoundingBox box)
        {
            return new BoundingBox(
                System.Math.Min(Min.X, box.Min.x),
                System.Math.Max(Max.X, box.Max.x),
                System.Math.Min(Min.Y, box.Min.y),
                System.Math.Max(Max.Y, box.Max.y),
                System.Math.Min(Min.Z, box.Min.z),
                System.Math.Max(Max.Z, box.Max.z));
        }

        //当前AABB和AABB相交检测
        public bool Intersects(BoundingBox box)
        {
            // A box is rejected only when it is separated on some axis. Because the comparisons
            // are strict, boxes that just touch at a face, edge or corner still count as
            // intersecting.
            if (Max.X < box.Min.x || Min.X > box.Max.x)
            {
                return false;
            }

            if (Max.Y < box.Min.y || Min.Y > box.Max.y)
            {
                return false;
            }

            if (Max.Z < box.Min.z || Min.Z > box.Max.z)
            {
                return false;
            }

            return true;
        }

        //当前AABB和点的相交检测
        public bool Contains(Vector32 point)
        {
            // A point lying on the boundary counts as contained, because equality with Min or Max
            // passes every test.
            if (point.X > Max.X || point.X < Min.X)
            {
                return false;
            }

            if (point.Y > Max.Y || point.Y < Min.Y)
            {
                return false;
            }

            if (point.Z > Max.Z || point.Z < Min.Z)
            {
                return false;
            }

            return true;
        }

        //当前AABB离指定点最近的点
        public Vector32 ClosestPoint(Vector32 point)
        {
            Vector32 result;

            // Each axis is clamped to [Min, Max] independently, which gives the nearest point of
            // the box. A point that is already inside is returned unchanged.
            if (point.X < Min.X)
            {
                result.X = Min.X;
            }
            else if (point.X > Max.X)
            {
                result.X = Max.X;
            }
            else
            {
                // Inside the box on an axis, the point's own coordinate is the nearest.
                result.X = point.X;
            }

            if (point.Y < Min.Y)
            {
                result.Y = Min.Y;
            }
            else if (point.Y > Max.Y)
            {
                result.Y = Max.Y;
            }
            else
            {
                result.Y = point.Y;
            }

            if (point.Z < Min.Z)
            {
                result.Z = Min.Z;
            }
            else if (point.Z > Max.Z)
            {
                result.Z = Max.Z;
            }
            else
            {
                result.Z = point.Z;
            }

            return result;
        }

        //当前AABB和线段相交检测
        public bool IntersectsSegment(Vector32 start, Vector32 end)
        {
            // This is a separating axis test: A0 is the half-vector from the segment's midpoint to
            // its end, and B0 holds the box's half-extents.
            Vector32 A0 = Vector32.Multiply(Vector32.Subtract(end, start), 0.5f);
            Vector32 B0 = Vector32.Multiply(Vector32.Subtract(Max, Min), 0.5f);

            // TV is the offset from the box center to the segment midpoint.
            Vector32 TV = Vector32.Subtract(Vector32.Add(start, A0), Vector32.Multiply(Vector32.Add(Min, Max), 0.5f));
            Vector32 EA = A0.Abs;

            // The first three tests use the box face normals. They reject when the offset exceeds
            // the box half-extent plus the segment's projected half-length. For example, box
            // (0,0,0)-(2,2,2) and segment (3,1,1)-(5,1,1) give A0 (1,0,0), B0 (1,1,1) and TV
            // (3,0,0), and 3 > 1+1 rejects the segment.
            if (System.Math.Abs(TV.X) > (B0.X + EA.X))
            {
                return false;
            }

            if (System.Math.Abs(TV.Y) > (B0.Y + EA.Y))
            {
                return false;
            }

            if (System.Math.Abs(TV.Z) > (B0.Z + EA.Z))
            {
                return false;
            }

            float epsilon = 0.000000000001f;

            // The last three tests use the cross products of the segment direction with the X, Y
            // and Z axes. Each compares the projected center offset against the box's projected
            // radius, with epsilon added to the bound.
            if (System.Math.Abs((A0.Y * TV.Z) - (A0.Z * TV.Y)) >
                (B0.Y * EA.Z + B0.Z * EA.Y + epsilon))
            {
                return false;
            }

            if (System.Math.Abs((A0.Z * TV.X) - (A0.X * TV.Z)) >
                (B0.Z * EA.X + B0.X * EA.Z + epsilon))
            {
                return false;
            }

            if (System.Math.Abs((A0.X * TV.Y) - (A0.Y * TV.X)) >
                (B0.X * EA.Y + B0.Y * EA.X + epsilon))
            {
                return false;
            }

            return true;
        }
    }
}
