/*
 * Holds four float components as public fields, set in order X, Y, Z, W by the constructor and
 * printed in that order.
 */
namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 4D vector of floats.
    /// </summary>
    public struct Vector42
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector42(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ", " + W + ")";
    }
}
