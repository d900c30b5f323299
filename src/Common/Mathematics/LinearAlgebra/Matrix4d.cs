/*
 * Holds a 4x4 double matrix as sixteen public fields named by row then column, with no operations
 * of its own.
 */
namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 4x4 matrix of doubles, row by row.
    /// </summary>
    public struct Matrix4d
    {
        public double M00, M01, M02, M03;
        public double M10, M11, M12, M13;
        public double M20, M21, M22, M23;
        public double M30, M31, M32, M33;

        /// <summary>
        /// Arguments run row by row: the first four become row 0, M00 to M03, and the last four row
        /// 3.
        /// </summary>
        public Matrix4d(double m00, double m01, double m02, double m03,
                        double m10, double m11, double m12, double m13,
                        double m20, double m21, double m22, double m23,
                        double m30, double m31, double m32, double m33)
        {
            M00 = m00; M01 = m01; M02 = m02; M03 = m03;
            M10 = m10; M11 = m11; M12 = m12; M13 = m13;
            M20 = m20; M21 = m21; M22 = m22; M23 = m23;
            M30 = m30; M31 = m31; M32 = m32; M33 = m33;
        }
    }
}
