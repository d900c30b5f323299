/*
 * Unit tests pin the expected results of 2D segment and rect intersection, nearest-segment
 * queries, double-precision quaternion construction and slerp, Jacobi eigen decomposition, and
 * axis-aligned box queries. Each test builds small inputs whose answers can be checked by hand and
 * compares them with asserts. Where floating-point rounding applies, the asserts allow 9 or 6
 * decimal places. The tests share no state.
 */
using System;
using Common.Geometry.Shapes;
using Common.Mathematics.LinearAlgebra;
using Geometry;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void SegmentsCrossAtOnePointOrOverlapAlongALine()
        {
            Vector2[] points;
            // The two diagonals of the 2x2 square cross at their midpoints, so the count is 1 and
            // the point is (1,1).
            Assert.Equal(1, GeometryUtil.IntersectSegments(new LineSegment(new Vector2(0, 0), new Vector2(2, 2)), new LineSegment(new Vector2(0, 2), new Vector2(2, 0)), out points));
            Assert.Equal(new Vector2(1, 1), points[0]);
            // These are parallel horizontal segments one unit apart, which are expected to give a
            // count of 0.
            Assert.Equal(0, GeometryUtil.IntersectSegments(new LineSegment(new Vector2(0, 0), new Vector2(1, 0)), new LineSegment(new Vector2(0, 1), new Vector2(1, 1)), out points));
            // These collinear segments share the stretch x=1..2, and the expected count is -1; the
            // points output is not checked in that case.
            Assert.Equal(-1, GeometryUtil.IntersectSegments(new LineSegment(new Vector2(0, 0), new Vector2(2, 0)), new LineSegment(new Vector2(1, 0), new Vector2(3, 0)), out points));

            // A segment leaving a rect through its right edge.
            Assert.Equal(1, GeometryUtil.IntersectRect(new Rect(0, 0, 4, 4), new LineSegment(new Vector2(2, 2), new Vector2(6, 2)), out points));
            // Rect takes x, y, width and height, so its right edge lies at x=0+4=4, where the
            // segment y=2 crosses it.
            Assert.Equal(new Vector2(4, 2), points[0]);
        }

        [Fact]
        public void ClosestPointReportsTheOffsetToTheNearestSegment()
        {
            // The query point (1,3) is one unit above the upper segment and three above the lower
            // one, so the upper segment wins.
            var result = GeometryUtil.ClosestPoint(new Vector2(1, 3), new LineSegment(new Vector2(0, 0), new Vector2(2, 0)), new LineSegment(new Vector2(0, 2), new Vector2(2, 2)));
            Assert.Equal(new Vector2(1, 2), result.Point);
            Assert.Equal(new Vector2(0, -1), result.offset);
            // At distance one, the offset already has unit length, so the normal equals it here.
            Assert.Equal(new Vector2(0, -1), result.Normal);
        }

        [Fact]
        public void QuaternionFromTwoVectorsTurnsTheOneOntoTheOther()
        {
            var from = new Vector3d(1, 0, 0);
            var to = new Vector3d(0, 1, 0);
            // The constructor takes the target vector first and the source second; rotating +x by
            // the result must give +y.
            var turned = new DoubleQuaternion(to, from) * from;
            Assert.Equal(0.0, turned.x, 9);
            Assert.Equal(1.0, turned.y, 9);
            Assert.Equal(0.0, turned.z, 9);
            // Opposite vectors take the half-turn branch.
            var back = new DoubleQuaternion(new Vector3d(-1, 0, 0), from) * from;
            Assert.Equal(-1.0, back.x, 9);
        }

        [Fact]
        public void QuaternionFromEulerDegreesTurnsAboutTheAxesAndSlerpTakesTheShortWay()
        {
            // With zero angles, the test expects exact equality with Identity, with no tolerance.
            Assert.Equal(DoubleQuaternion.Identity, DoubleQuaternion.FromEulerDegrees(new Vector3d(0, 0, 0)));
            var quarter = DoubleQuaternion.FromEulerDegrees(new Vector3d(0, 0, 90));
            var turned = quarter * new Vector3d(1, 0, 0);
            Assert.Equal(0.0, turned.x, 9);
            Assert.Equal(1.0, turned.y, 9);
            // -quarter is the same turn: halfway to it is that turn, not a zero blend.
            var half = quarter.Slerp(quarter, new DoubleQuaternion(-quarter.X, -quarter.Y, -quarter.Z, -quarter.W), 0.5) * new Vector3d(1, 0, 0);
            Assert.Equal(1.0, half.y, 9);
        }

        [Fact]
        public void JacobiEigenFindsTheEigenvaluesOfASymmetricMatrix()
        {
            // The upper 2x2 block [[2,1],[1,2]] has eigenvalues 2-1=1 and 2+1=3, and the isolated
            // z entry gives 5. The values come back in no set order, hence the sort.
            var m = new Matrix3x32(2, 1, 0, 1, 2, 0, 0, 0, 5);
            MatrixDecompositions.JacobiEigen(m, out Matrix3x32 vectors, out Vector3d values);
            var sorted = new[] { values.x, values.y, values.z };
            Array.Sort(sorted);
            Assert.Equal(1.0, sorted[0], 6);
            Assert.Equal(3.0, sorted[1], 6);
            Assert.Equal(5.0, sorted[2], 6);
            // The eigenvectors are orthonormal, so their determinant is +1 or -1; Abs accepts
            // either handedness.
            Assert.Equal(1.0, Math.Abs(vectors.Determinant), 6);
        }

        [Fact]
        public void BoundingBoxSegmentTestCountsTouchingAsAHit()
        {
            var box = new BoundingBox(new Vector3d(0, 0, 0), new Vector3d(1, 1, 1));
            Assert.True(box.IntersectsSegment(new Vector3d(-1, 0.5, 0.5), new Vector3d(2, 0.5, 0.5)));
            // The line y=1 only grazes the top face, yet the test expects it to count as a hit.
            Assert.True(box.IntersectsSegment(new Vector3d(-1, 1, 0.5), new Vector3d(2, 1, 0.5)));
            Assert.False(box.IntersectsSegment(new Vector3d(-1, 2, 0.5), new Vector3d(2, 2, 0.5)));
            // The centre is (0+1)/2 = 0.5 on each axis.
            Assert.Equal(0.5, box.Center.x, 9);
        }

        [Fact]
        public void BoundingBoxClosestPointKeepsAPointInsideAndClampsOneOutside()
        {
            var box = new BoundingBox2(new Vector32(0, 0, 0), new Vector32(10, 10, 10));
            Assert.Equal(new Vector32(4, 6, 5), box.ClosestPoint(new Vector32(4, 6, 5)));
            // Each axis is clamped on its own: x=12 becomes 10, y=3 stays, and z=-2 becomes 0.
            Assert.Equal(new Vector32(10, 3, 0), box.ClosestPoint(new Vector32(12, 3, -2)));
            var box3d = new BoundingBox(new Vector3d(0, 0, 0), new Vector3d(10, 10, 10));
            Assert.Equal(new Vector3d(4, 6, 5), box3d.ClosestPoint(new Vector3d(4, 6, 5)));
        }
    }
}
