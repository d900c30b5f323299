/*
 * Represents a three-component float vector with public mutable fields X, Y and Z. Static members
 * such as Add, Divide, Cross and Lerp return new values, while Normalize, Minimize, Maximize,
 * TakeAbsolute and Clamp overwrite the vector in place, so calling them on a copy leaves the
 * source unchanged. It also projects to 2D and homogeneous form and converts to and from
 * comma-separated text.
 */
namespace Common.Mathematics.LinearAlgebra
{
    using System;
    using System.Globalization;

    public struct Vector32
    {
        public Vector2f XY => new Vector2f(X, Y);
        /// <summary>
        /// In the usual homogeneous convention a W of 0 makes a 4x4 transform skip its translation
        /// part, which suits a direction; HomogeneousPoint uses W of 1 so translation is applied.
        /// </summary>
        public Vector42 HomogeneousDirection => new Vector42(X, Y, Z, 0.0f);
        public Vector42 HomogeneousPoint => new Vector42(X, Y, Z, 1.0f);

        public Vector32(float value)
        {
            X = value;
            Y = value;
            Z = value;
        }

        public Vector32(float X, float Y, float Z)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }

        public Vector32(Vector2f xy, float Z)
        {
            X = xy.X;
            Y = xy.Y;
            this.Z = Z;
        }

        /// <summary>
        /// Maps 0, 1 and 2 to X, Y and Z for both reading and writing; any other index, negative
        /// ones included, throws IndexOutOfRangeException.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return X;
                    case 1:
                        return Y;
                    case 2:
                        return Z;
                    default:
                        throw new IndexOutOfRangeException("Vector3f index out of range: " + index);
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        X = value;
                        break;
                    case 1:
                        Y = value;
                        break;
                    case 2:
                        Z = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException("Vector3f index out of range: " + index);
                }
            }
        }

        public float Magnitude => (float)System.Math.Sqrt(SqrMagnitude);
        public float SqrMagnitude => (X * X + Y * Y + Z * Z);

        public Vector32 Normalized
        {
            get
            {
                // Computes the reciprocal length in double, then scales a copy: (3,0,4) has length
                // 5, scale 0.2, result (0.6,0,0.8). A zero vector gives an infinite scale and NaN
                // in every component.
                var scale = (float)(1d / System.Math.Sqrt(X * X + Y * Y + Z * Z));
                return new Vector32(X * scale, Y * scale, Z * scale);
            }
        }

        public Vector32 Abs => new Vector32(System.Math.Abs(X), System.Math.Abs(Y), System.Math.Abs(Z));

        public static Vector32 Add(Vector32 left, Vector32 right)
        {
            return new Vector32(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector32 Add(Vector32 left, float value)
        {
            return new Vector32(left.X + value, left.Y + value, left.Z + value);
        }

        public static Vector32 Subtract(Vector32 left, Vector32 right)
        {
            return new Vector32(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector32 Subtract(Vector32 left, float value)
        {
            return new Vector32(left.X - value, left.Y - value, left.Z - value);
        }

        public static Vector32 Multiply(Vector32 left, Vector32 right)
        {
            return new Vector32(left.X * right.X, left.Y * right.Y, left.Z * right.Z);
        }

        public static Vector32 Multiply(Vector32 vector, float value)
        {
            return new Vector32(vector.X * value, vector.Y * value, vector.Z * value);
        }

        public static Vector32 Multiply(float value, Vector32 vector)
        {
            return new Vector32(vector.X * value, vector.Y * value, vector.Z * value);
        }

        /// <summary>
        /// Divides component by component; a zero divisor gives infinity or NaN by IEEE float rules
        /// instead of throwing.
        /// </summary>
        public static Vector32 Divide(Vector32 left, Vector32 right)
        {
            return new Vector32(left.X / right.X, left.Y / right.Y, left.Z / right.Z);
        }

        public static Vector32 Divide(Vector32 vector, float value)
        {
            return new Vector32(vector.X / value, vector.Y / value, vector.Z / value);
        }

        /// <summary>
        /// Exact float comparison: 0 equals -0, but a vector holding NaN is not equal even to
        /// itself, and Inequality then reports it unequal.
        /// </summary>
        public static bool Equality(Vector32 left, Vector32 right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        public static bool Inequality(Vector32 left, Vector32 right)
        {
            return !(left.X == right.X && left.Y == right.Y && left.Z == right.Z);
        }

        public override bool Equals(object obj)
        {
            // A null or any non-Vector32 object is never equal.
            if (!(obj is Vector32))
                return false;

            var other = (Vector32)obj;
            return Equality(this, other);
        }

        /// <summary>
        /// Each component may differ by up to tolerance inclusive: (1,2,3) against (1.5,2,3) with
        /// tolerance 0.5 passes, since 0.5 is not greater than 0.5.
        /// </summary>
        public bool AlmostEquals(Vector32 vector, float tolerance)
        {
            if (System.Math.Abs(X - vector.X) > tolerance)
                return false;
            if (System.Math.Abs(Y - vector.Y) > tolerance)
                return false;
            if (System.Math.Abs(Z - vector.Z) > tolerance)
                return false;

            return true;
        }

        public bool IsEqualTo(Vector32 vector)
        {
            return Equality(this, vector);
        }

        public override int GetHashCode()
        {
            // Folds the components in float arithmetic and truncates to int; the zero vector gives
            // 851·37·37 = 1164979, and vectors differing only in their fractions often share a
            // hash.
            return (int)(((23f * 37f + X) * 37f + Y) * 37f + Z);
        }

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal mark, so the commas only separate
            // components and Parse, using the same culture, can split them back.
            return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture) + "," + Z.ToString(CultureInfo.InvariantCulture);
        }

        public static Vector32 Parse(string value)
        {
            // Any failure, null input included, is swallowed: components parsed so far keep their
            // values and the rest stay 0, so "1,2" yields (1,2,0); parts after the third are
            // ignored.
            Vector32 result = default(Vector32);

            try
            {
                var parts = value.Split(new[] { "," }, StringSplitOptions.None);
                result.X = float.Parse(parts[0], CultureInfo.InvariantCulture);
                result.Y = float.Parse(parts[1], CultureInfo.InvariantCulture);
                result.Z = float.Parse(parts[2], CultureInfo.InvariantCulture);
            }
            catch
            {
            }

            return result;
        }

        public static float Dot(Vector32 first, Vector32 second)
        {
            return first.X * second.X + first.Y * second.Y + first.Z * second.Z;
        }

        public void Normalize()
        {
            // Same scaling as Normalized but done in float on this instance; a zero vector becomes
            // NaN in every component.
            var scale = 1.0f / (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
            X *= scale;
            Y *= scale;
            Z *= scale;
        }

        public Vector32 Cross(Vector32 vector)
        {
            // Matches the static Cross with this vector first; UnitX crossed with UnitY gives
            // UnitZ, and swapping operands negates the result.
            return new Vector32(Y * vector.Z - Z * vector.Y,
                                  Z * vector.X - X * vector.Z,
                                  X * vector.Y - Y * vector.X);
        }

        public static Vector32 Cross(Vector32 first, Vector32 second)
        {
            return new Vector32(first.Y * second.Z - first.Z * second.Y,
                                  first.Z * second.X - first.X * second.Z,
                                  first.X * second.Y - first.Y * second.X);
        }

        public static float Distance(Vector32 first, Vector32 second)
        {
            return (float)System.Math.Sqrt(DistanceSquared(first, second));
        }

        public static float DistanceSquared(Vector32 first, Vector32 second)
        {
            var dx = first.X - second.X;
            var dy = first.Y - second.Y;
            var dz = first.Z - second.Z;

            return dx * dx + dy * dy + dz * dz;
        }

        public void Minimize(float value)
        {
            // Keeps the smaller of each component and the argument, in place; Maximize mirrors
            // this with the larger.
            X = System.Math.Min(X, value);
            Y = System.Math.Min(Y, value);
            Z = System.Math.Min(Z, value);
        }

        public void Minimize(Vector32 vector)
        {
            X = System.Math.Min(X, vector.X);
            Y = System.Math.Min(Y, vector.Y);
            Z = System.Math.Min(Z, vector.Z);
        }

        public void Maximize(float value)
        {
            X = System.Math.Max(X, value);
            Y = System.Math.Max(Y, value);
            Z = System.Math.Max(Z, value);
        }

        public void Maximize(Vector32 vector)
        {
            X = System.Math.Max(X, vector.X);
            Y = System.Math.Max(Y, vector.Y);
            Z = System.Math.Max(Z, vector.Z);
        }

        public void TakeAbsolute()
        {
            X = System.Math.Abs(X);
            Y = System.Math.Abs(Y);
            Z = System.Math.Abs(Z);
        }

        public void Clamp(float min, float max)
        {
            // The upper bound is applied before the lower one, so if min exceeds max every
            // component ends at min: Clamp(5, 1) turns 3 into 5.
            X = System.Math.Max(System.Math.Min(X, max), min);
            Y = System.Math.Max(System.Math.Min(Y, max), min);
            Z = System.Math.Max(System.Math.Min(Z, max), min);
        }

        public void Clamp(Vector32 min, Vector32 max)
        {
            X = System.Math.Max(System.Math.Min(X, max.X), min.X);
            Y = System.Math.Max(System.Math.Min(Y, max.Y), min.Y);
            Z = System.Math.Max(System.Math.Min(Z, max.Z), min.Z);
        }

        public static Vector32 Lerp(Vector32 from, Vector32 to, float amount)
        {
            // Amount is not clamped: 0 gives from, 1 gives to and values outside [0,1]
            // extrapolate; from 0 to 10 with amount 0.25 gives 2.5.
            var inverse = 1.0f - amount;

            return new Vector32
            {
                X = from.X * inverse + to.X * amount,
                Y = from.Y * inverse + to.Y * amount,
                Z = from.Z * inverse + to.Z * amount,
            };
        }

        /// <summary>
        /// As readonly static fields these cannot be reassigned, and in-place methods called on
        /// them act on a copy, so the constants stay unchanged.
        /// </summary>
        public static readonly Vector32 UnitX = new Vector32(1.0f, 0.0f, 0.0f);
        public static readonly Vector32 UnitY = new Vector32(0.0f, 1.0f, 0.0f);
        public static readonly Vector32 UnitZ = new Vector32(0.0f, 0.0f, 1.0f);
        public static readonly Vector32 Zero = new Vector32(0.0f, 0.0f, 0.0f);
        public static readonly Vector32 One = new Vector32(1.0f, 1.0f, 1.0f);

        public float X, Y, Z;
    }
}
