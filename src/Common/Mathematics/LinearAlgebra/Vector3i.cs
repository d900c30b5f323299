/*
 * Holds three int components as public fields; ToString prints them as (X, Y, Z).
 */
namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 3D vector of ints.
    /// </summary>
    public struct Vector3i
    {
        public int X;
        public int Y;
        public int Z;

        public Vector3i(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }
}
