/*
 * A three-component vector with Fixed components, supporting component-wise arithmetic, exact
 * equality, length, distance, normalization and linear interpolation, all done through Fixed's
 * static methods. Distance feeds Subtract into Length, and Length takes Fixed.Sqrt of the
 * LengthSquared sum. Normalize scales the receiver in place and skips zero or very short vectors,
 * while Normalized applies it to a copy. Lerp combines two Multiply calls with one Add, weighting
 * the endpoints by (1 - t) and t.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Rebellion.Battle
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector32
    {
        public Fixed X;
        public Fixed Y;
        public Fixed Z;

        public Vector32(Fixed x, Fixed y, Fixed z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vector32(Vector32 other)
        {
            X = other.X;
            Y = other.Y;
            Z = other.Z;
        }

        [IndexerName("Item")]
        public Fixed this[int index]
        {
            get
            {
                // No range check is made: 0 gives X, 1 gives Y, and every other index, including
                // negatives, gives Z.
                if (index == 0)
                {
                    return X;
                }
                if (index == 1)
                {
                    return Y;
                }
                return Z;
            }
            set
            {
                // Writes follow the same mapping as reads, so any index other than 0 or 1
                // overwrites Z.
                if (index == 0)
                {
                    X = value;
                    return;
                }
                if (index == 1)
                {
                    Y = value;
                    return;
                }
                Z = value;
            }
        }

        public static Vector32 Zero
        {
            get
            {
                // A new zero vector is built from Fixed.Zero on every read.
                return new Vector32(Fixed.Zero, Fixed.Zero, Fixed.Zero);
            }
        }

        [SpecialName]
        public static Vector32 Add(Vector32 left, Vector32 right)
        {
            Fixed x = Fixed.Add(left.X, right.X);
            Fixed y = Fixed.Add(left.Y, right.Y);
            Fixed z = Fixed.Add(left.Z, right.Z);
            return new Vector32(x, y, z);
        }

        [SpecialName]
        public static Vector32 Subtract(Vector32 left, Vector32 right)
        {
            Fixed x = Fixed.Subtract(left.X, right.X);
            Fixed y = Fixed.Subtract(left.Y, right.Y);
            Fixed z = Fixed.Subtract(left.Z, right.Z);
            return new Vector32(x, y, z);
        }

        [SpecialName]
        public static Vector32 Multiply(Fixed scalar, Vector32 vector)
        {
            // Both scalar overloads compute Fixed.Multiply(component, scalar), so scalar position
            // does not affect the result.
            Fixed x = Fixed.Multiply(vector.X, scalar);
            Fixed y = Fixed.Multiply(vector.Y, scalar);
            Fixed z = Fixed.Multiply(vector.Z, scalar);
            return new Vector32(x, y, z);
        }

        [SpecialName]
        public static Vector32 Multiply(Vector32 vector, Fixed scalar)
        {
            Fixed x = Fixed.Multiply(vector.X, scalar);
            Fixed y = Fixed.Multiply(vector.Y, scalar);
            Fixed z = Fixed.Multiply(vector.Z, scalar);
            return new Vector32(x, y, z);
        }

        [SpecialName]
        public static Vector32 Divide(Vector32 vector, Fixed scalar)
        {
            Fixed x = Fixed.Divide(vector.X, scalar);
            Fixed y = Fixed.Divide(vector.Y, scalar);
            Fixed z = Fixed.Divide(vector.Z, scalar);
            return new Vector32(x, y, z);
        }

        [SpecialName]
        public static bool Equality(Vector32 left, Vector32 right)
        {
            // All three components must match; Inequality returns true as soon as any one differs.
            return Fixed.Equality(left.X, right.X) && Fixed.Equality(left.Y, right.Y) && Fixed.Equality(left.Z, right.Z);
        }

        [SpecialName]
        public static bool Inequality(Vector32 left, Vector32 right)
        {
            return Fixed.Inequality(left.X, right.X) || Fixed.Inequality(left.Y, right.Y) || Fixed.Inequality(left.Z, right.Z);
        }

        public static Fixed LengthSquared(Vector32 vector)
        {
            // X² and Y² are summed first, then Z² is added.
            return Fixed.Add(Fixed.Add(Fixed.Multiply(vector.X, vector.X), Fixed.Multiply(vector.Y, vector.Y)), Fixed.Multiply(vector.Z, vector.Z));
        }

        public static Fixed Distance(Vector32 left, Vector32 right)
        {
            // From (0, 0, 0) to (1, 2, 2) the difference is (-1, -2, -2), its squared length is 9,
            // and the distance is 3.
            return Length(Subtract(left, right));
        }

        public static Fixed Length(Vector32 vector)
        {
            return Fixed.Sqrt(LengthSquared(vector));
        }

        public void Normalize()
        {
            Fixed length = Fixed.Add(Fixed.Add(Fixed.Multiply(X, X), Fixed.Multiply(Y, Y)), Fixed.Multiply(Z, Z));
            // An exact zero vector returns before Fixed.Sqrt and before the reciprocal division.
            if (Fixed.Equality(length, Fixed.Zero))
            {
                return;
            }
            length = Fixed.Sqrt(length);
            // A vector shorter than the 0.0001 threshold is left as it is, so callers cannot
            // assume a unit-length result.
            if (Fixed.LessThan(length, Fixed.FromNumber(0.0001)))
            {
                return;
            }
            // The reciprocal is computed once and applied to all three components: (0, 3, 4) has
            // length 5 and becomes (0, 0.6, 0.8), subject to Fixed rounding.
            length = Fixed.Divide(1, length);
            X = Fixed.Multiply(X, length);
            Y = Fixed.Multiply(Y, length);
            Z = Fixed.Multiply(Z, length);
        }

        public Vector32 Normalized()
        {
            // The copy is normalized so the receiver keeps its value.
            Vector32 result = new Vector32(this);
            result.Normalize();
            return result;
        }

        public override string ToString()
        {
            return $"x:{X} y:{Y} z:{Z}";
        }

        public override bool Equals(object obj)
        {
            return obj is Vector32 && Equality((Vector32)obj, this);
        }

        public override int GetHashCode()
        {
            // Adds the three component hashes, so equal vectors hash alike as long as Fixed's
            // hashes do.
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
        }

        public static Vector32 Lerp(Vector32 from, Vector32 to, Fixed t)
        {
            // t is not clamped, so values outside 0 to 1 extrapolate past the endpoints; from (0,
            // 0, 0) to (10, 20, 30) with t = 0.5 the weights are 0.5 and 0.5, giving (5, 10, 15).
            return Add(Multiply(from, Fixed.Subtract(1, t)), Multiply(to, t));
        }
    }
}
