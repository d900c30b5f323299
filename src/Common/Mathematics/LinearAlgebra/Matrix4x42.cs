/*
 * Holds a 4x4 float matrix as sixteen public fields named by row then column, with no operations
 * of its own.
 */
namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 4x4 matrix of floats, row by row.
    /// </summary>
    public struct Matrix4x42
    {
        public float M00, M01, M02, M03;
        public float M10, M11, M12, M13;
        public float M20, M21, M22, M23;
        public float M30, M31, M32, M33;

        /// <summary>
        /// Arguments run row by row: the first four become row 0, M00 to M03, and the last four row
        /// 3.
        /// </summary>
        public Matrix4x42(float m00, float m01, float m02, float m03,
                          float m10, float m11, float m12, float m13,
                          float m20, float m21, float m22, float m23,
                          float m30, float m31, float m32, float m33)
        {
            M00 = m00; M01 = m01; M02 = m02; M03 = m03;
            M10 = m10; M11 = m11; M12 = m12; M13 = m13;
            M20 = m20; M21 = m21; M22 = m22; M23 = m23;
            M30 = m30; M31 = m31; M32 = m32; M33 = m33;
        }
    }
}
