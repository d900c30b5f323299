namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 2D vector of floats.
    /// </summary>
    public struct Vector2f
    {
        public float X;
        public float Y;

        public Vector2f(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => "(" + X + ", " + Y + ")";
    }
}
