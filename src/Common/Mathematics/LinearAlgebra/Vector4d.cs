/*
 * Holds four double components as public fields, set in order x, y, z, w by the constructor and
 * printed in that order.
 */
namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 4D vector of doubles.
    /// </summary>
    public struct Vector4d
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Vector4d(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public override string ToString() => "(" + x + ", " + y + ", " + z + ", " + w + ")";
    }
}
