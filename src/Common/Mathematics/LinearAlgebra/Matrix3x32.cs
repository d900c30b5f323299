/*
 * Holds a 3x3 double matrix as nine named fields and reaches them by (row, column) through an
 * indexer that maps row * 3 + column onto those fields. The row and column accessors and the
 * matrix product all go through that indexer, while the vector product reads the fields directly.
 */
using System;

namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 3x3 matrix of doubles; M01 is row 0, column 1.
    /// </summary>
    public struct Matrix3x32
    {
        public double M00, M01, M02;
        public double M10, M11, M12;
        public double M20, M21, M22;

        public static readonly Matrix3x32 Identity = new Matrix3x32(1, 0, 0, 0, 1, 0, 0, 0, 1);

        public Matrix3x32(double m00, double m01, double m02,
                          double m10, double m11, double m12,
                          double m20, double m21, double m22)
        {
            M00 = m00; M01 = m01; M02 = m02;
            M10 = m10; M11 = m11; M12 = m12;
            M20 = m20; M21 = m21; M22 = m22;
        }

        public double this[int row, int column]
        {
            get
            {
                // Only the flattened index row * 3 + column is checked: (1, 2) gives 5 and M12,
                // while a pair whose index falls outside 0..8, such as (2, 3), throws.
                switch (row * 3 + column)
                {
                    case 0: return M00;
                    case 1: return M01;
                    case 2: return M02;
                    case 3: return M10;
                    case 4: return M11;
                    case 5: return M12;
                    case 6: return M20;
                    case 7: return M21;
                    case 8: return M22;
                    default: throw new IndexOutOfRangeException("Matrix3x32 index out of range: " + row + "," + column);
                }
            }
            set
            {
                switch (row * 3 + column)
                {
                    case 0: M00 = value; break;
                    case 1: M01 = value; break;
                    case 2: M02 = value; break;
                    case 3: M10 = value; break;
                    case 4: M11 = value; break;
                    case 5: M12 = value; break;
                    case 6: M20 = value; break;
                    case 7: M21 = value; break;
                    case 8: M22 = value; break;
                    default: throw new IndexOutOfRangeException("Matrix3x32 index out of range: " + row + "," + column);
                }
            }
        }

        /// <summary>
        /// Each argument position (r, c) takes field M(c, r), so rows become columns and the
        /// diagonal stays put.
        /// </summary>
        public Matrix3x32 Transpose => new Matrix3x32(M00, M10, M20, M01, M11, M21, M02, M12, M22);

        /// <summary>
        /// Cofactor expansion along row 0 with signs +, -, +; for Identity this is 1 * (1 * 1 - 0 *
        /// 0) - 0 + 0 = 1.
        /// </summary>
        public double Determinant =>
            M00 * (M11 * M22 - M12 * M21) - M01 * (M10 * M22 - M12 * M20) + M02 * (M10 * M21 - M11 * M20);

        public Vector3d GetRow(int row) => new Vector3d(this[row, 0], this[row, 1], this[row, 2]);

        /// <summary>
        /// Writes into this struct, so calling it on a copy leaves the original unchanged.
        /// </summary>
        public void SetRow(int row, Vector3d v)
        {
            this[row, 0] = v.x;
            this[row, 1] = v.y;
            this[row, 2] = v.z;
        }

        public Vector3d GetColumn(int column) => new Vector3d(this[0, column], this[1, column], this[2, column]);

        public void SetColumn(int column, Vector3d v)
        {
            this[0, column] = v.x;
            this[1, column] = v.y;
            this[2, column] = v.z;
        }

        /// <summary>
        /// Each result entry (r, c) is row r of a dotted with column c of b, so the order of a and
        /// b matters.
        /// </summary>
        public static Matrix3x32 Multiply(Matrix3x32 a, Matrix3x32 b)
        {
            // Starts with all fields zero; every one of its nine entries is overwritten by the
            // loop.
            var result = new Matrix3x32();
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    result[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c];
                }
            }
            return result;
        }

        /// <summary>
        /// Treats v as a column vector: component i of the result is row i of m dotted with v.
        /// </summary>
        public static Vector3d Multiply(Matrix3x32 m, Vector3d v)
        {
            return new Vector3d(m.M00 * v.x + m.M01 * v.y + m.M02 * v.z,
                                m.M10 * v.x + m.M11 * v.y + m.M12 * v.z,
                                m.M20 * v.x + m.M21 * v.y + m.M22 * v.z);
        }
    }
}
