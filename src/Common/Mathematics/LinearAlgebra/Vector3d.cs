/*
 * Holds a 3D double vector with value arithmetic: the operators build new vectors, and the named
 * static and instance methods such as Add, Dot and Cross forward to them. Among its methods, only
 * Normalize and the indexer's setter change the vector in place.
 */
using System;

namespace Common.Mathematics.LinearAlgebra
{
    /// <summary>
    /// A 3D vector of doubles.
    /// </summary>
    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        /// <summary>
        /// Fills all three components with v, e.g. new Vector3d(2) is (2, 2, 2).
        /// </summary>
        public Vector3d(double v)
        {
            x = v;
            y = v;
            z = v;
        }

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double Magnitude => Math.Sqrt(x * x + y * y + z * z);

        public double SqrMagnitude => x * x + y * y + z * z;

        public Vector3d Normalized
        {
            get
            {
                double length = Magnitude;
                // A zero vector has length 0 and comes back unchanged instead of being divided by
                // zero; (3, 0, 4) has length 5 and gives (0.6, 0, 0.8).
                return length > 0.0 ? new Vector3d(x / length, y / length, z / length) : this;
            }
        }

        public Vector3d Absolute => new Vector3d(Math.Abs(x), Math.Abs(y), Math.Abs(z));

        public void Normalize()
        {
            // Replaces the whole struct with its unit copy; called on a copy, it changes only that
            // copy.
            this = Normalized;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.x, -a.y, -a.z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.x * s, a.y * s, a.z * s);
        public static Vector3d operator *(double s, Vector3d a) => new Vector3d(a.x * s, a.y * s, a.z * s);
        /// <summary>
        /// Division by zero follows double rules and yields infinities or NaN rather than an
        /// exception.
        /// </summary>
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.x / s, a.y / s, a.z / s);

        public static Vector3d Add(Vector3d a, Vector3d b) => a + b;
        public static Vector3d Subtract(Vector3d a, Vector3d b) => a - b;
        public static Vector3d Multiply(Vector3d a, double s) => a * s;
        public static Vector3d Divide(Vector3d a, double s) => a / s;

        /// <summary>The vector divided by s.</summary>
        public static Vector3d Quotient(Vector3d a, double s) => a / s;

        public static double Dot(Vector3d a, Vector3d b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static double DotProduct(Vector3d a, Vector3d b) => Dot(a, b);

        /// <summary>
        /// Right-handed: (1, 0, 0).Cross((0, 1, 0)) is (0, 0, 1), and swapping the operands negates
        /// the result.
        /// </summary>
        public Vector3d Cross(Vector3d v) => new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);

        public Vector3d CrossProduct(Vector3d v) => Cross(v);

        public double this[int i]
        {
            get
            {
                // Indices 0, 1 and 2 map to x, y and z; any other index throws.
                switch (i)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException("Vector3d index out of range: " + i);
                }
            }
            set
            {
                switch (i)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException("Vector3d index out of range: " + i);
                }
            }
        }

        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }
}
