/*
 * A two-component vector with Fixed components that follows the same pattern as the float vector,
 * routing every operation through Fixed's static methods: Add, Subtract, Multiply, Divide, Sqrt,
 * Equality and LessThan. Integer inputs are turned into Fixed with Fixed.FromNumber or passed to
 * Fixed overloads that take an int. Distance feeds Subtract into Length, and Length takes
 * Fixed.Sqrt of LengthSquared. Normalize works in place and returns early for zero or very short
 * vectors, while Normalized works on a copy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Rebellion.Battle
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector22
    {
        public Fixed X;
        public Fixed Y;

        public Vector22(Fixed x, Fixed y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Only Y comes in as an int and is converted through Fixed.FromNumber; X is stored as
        /// given.
        /// </summary>
        public Vector22(Fixed x, int y)
        {
            this.X = x;
            this.Y = Fixed.FromNumber(y);
        }

        public Vector22(int x, int y)
        {
            this.X = Fixed.FromNumber(x);
            this.Y = Fixed.FromNumber(y);
        }

        public Vector22(Vector22 other)
        {
            X = other.X;
            Y = other.Y;
        }

        [SpecialName]
        public static Vector22 Subtract(Vector22 vector, int value)
        {
            // The integer goes straight to Fixed.Subtract for each component, so (5, 7) minus 2
            // gives (3, 5).
            Fixed x = Fixed.Subtract(vector.X, value);
            Fixed y = Fixed.Subtract(vector.Y, value);
            return new Vector22(x, y);
        }

        [IndexerName("Item")]
        public Fixed this[int index]
        {
            get
            {
                // No range check is made: index 0 reads X and every other value, including
                // negatives, reads Y.
                if (index != 0)
                {
                    return Y;
                }
                return X;
            }
            set
            {
                // The setter mirrors the getter, so only 0 writes X.
                if (index == 0)
                {
                    X = value;
                    return;
                }
                Y = value;
            }
        }

        public static Vector22 Zero
        {
            get
            {
                // A new zero vector is built from Fixed.Zero on every read.
                return new Vector22(Fixed.Zero, Fixed.Zero);
            }
        }

        [SpecialName]
        public static Vector22 Add(Vector22 left, Vector22 right)
        {
            Fixed x = Fixed.Add(left.X, right.X);
            Fixed y = Fixed.Add(left.Y, right.Y);
            return new Vector22(x, y);
        }

        [SpecialName]
        public static Vector22 Subtract(Vector22 left, Vector22 right)
        {
            Fixed x = Fixed.Subtract(left.X, right.X);
            Fixed y = Fixed.Subtract(left.Y, right.Y);
            return new Vector22(x, y);
        }

        [SpecialName]
        public static Vector22 Multiply(Fixed scalar, Vector22 vector)
        {
            // Both scalar overloads call Fixed.Multiply(component, scalar), so argument order does
            // not change the result.
            Fixed x = Fixed.Multiply(vector.X, scalar);
            Fixed y = Fixed.Multiply(vector.Y, scalar);
            return new Vector22(x, y);
        }

        [SpecialName]
        public static Vector22 Multiply(Vector22 vector, Fixed scalar)
        {
            Fixed x = Fixed.Multiply(vector.X, scalar);
            Fixed y = Fixed.Multiply(vector.Y, scalar);
            return new Vector22(x, y);
        }

        [SpecialName]
        public static Vector22 Divide(Vector22 vector, Fixed scalar)
        {
            Fixed x = Fixed.Divide(vector.X, scalar);
            Fixed y = Fixed.Divide(vector.Y, scalar);
            return new Vector22(x, y);
        }

        [SpecialName]
        public static bool Equality(Vector22 left, Vector22 right)
        {
            // Each component must satisfy Fixed.Equality; Inequality is the exact negation, true
            // as soon as either component differs.
            return Fixed.Equality(left.X, right.X) && Fixed.Equality(left.Y, right.Y);
        }

        [SpecialName]
        public static bool Inequality(Vector22 left, Vector22 right)
        {
            return Fixed.Inequality(left.X, right.X) || Fixed.Inequality(left.Y, right.Y);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector22 && Equality((Vector22)obj, this);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode();
        }

        public static Fixed LengthSquared(Vector22 vector)
        {
            return Fixed.Add(Fixed.Multiply(vector.X, vector.X), Fixed.Multiply(vector.Y, vector.Y));
        }

        public static Fixed Distance(Vector22 left, Vector22 right)
        {
            // For (1, 1) and (4, 5) the difference is (-3, -4), its squared length is 25, and the
            // distance is 5.
            return Length(Subtract(left, right));
        }

        public static Fixed Length(Vector22 vector)
        {
            return Fixed.Sqrt(LengthSquared(vector));
        }

        public void Normalize()
        {
            Fixed length = Fixed.Add(Fixed.Multiply(X, X), Fixed.Multiply(Y, Y));
            // A zero squared length returns before Fixed.Sqrt is called and before the reciprocal
            // division.
            if (Fixed.Equality(length, Fixed.Zero))
            {
                return;
            }
            length = Fixed.Sqrt(length);
            // The 0.0001 threshold is converted through Fixed.FromNumber on each call; anything
            // shorter is returned unchanged, not as a unit vector.
            if (Fixed.LessThan(length, Fixed.FromNumber(0.0001)))
            {
                return;
            }
            // One reciprocal with the integer numerator 1 is applied to both components: (3, 4)
            // has length 5 and reciprocal 0.2, giving (0.6, 0.8) subject to the rounding of
            // Fixed.Divide and Fixed.Multiply.
            length = Fixed.Divide(1, length);
            X = Fixed.Multiply(X, length);
            Y = Fixed.Multiply(Y, length);
        }

        public Vector22 Normalized()
        {
            // Normalizing a copy leaves the receiver untouched.
            Vector22 result = new Vector22(this);
            result.Normalize();
            return result;
        }

        public override string ToString()
        {
            return $"x:{X} y:{Y}";
        }
    }
}
