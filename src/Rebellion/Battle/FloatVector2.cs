/*
 * A two-component single-precision vector with value semantics, supporting construction from
 * floats, ints or a copy, component access by index, component-wise arithmetic through static
 * methods, exact equality, length, distance and normalization. Apart from the constructors, only
 * Normalize and the indexer setter change an existing value; every other method returns a new
 * vector. Distance builds on Subtract and Length, and Length builds on LengthSquared. Normalized
 * copies the receiver before normalizing, so the original keeps its value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Rebellion.Battle
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FloatVector2
    {
        public float X;
        public float Y;

        public FloatVector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// The ints are converted to float on assignment, so magnitudes above 2^24 may lose
        /// low-order digits.
        /// </summary>
        public FloatVector2(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        public FloatVector2(FloatVector2 other)
        {
            X = other.X;
            Y = other.Y;
        }

        [SpecialName]
        public static FloatVector2 Subtract(FloatVector2 vector, int value)
        {
            float x = vector.X - (float)value;
            float y = vector.Y - (float)value;
            return new FloatVector2(x, y);
        }

        [IndexerName("Item")]
        public float this[int index]
        {
            get
            {
                // No range check is made: any index other than 0, including negatives and values
                // above 1, reads Y.
                if (index != 0)
                {
                    return Y;
                }
                return X;
            }
            set
            {
                // Writes mirror reads, so 0 sets X and every other index sets Y.
                if (index == 0)
                {
                    X = value;
                    return;
                }
                Y = value;
            }
        }

        public static FloatVector2 Zero
        {
            get
            {
                return new FloatVector2(0, 0);
            }
        }

        [SpecialName]
        public static FloatVector2 Add(FloatVector2 left, FloatVector2 right)
        {
            float x = left.X + right.X;
            float y = left.Y + right.Y;
            return new FloatVector2(x, y);
        }

        [SpecialName]
        public static FloatVector2 Subtract(FloatVector2 left, FloatVector2 right)
        {
            float x = left.X - right.X;
            float y = left.Y - right.Y;
            return new FloatVector2(x, y);
        }

        [SpecialName]
        public static FloatVector2 Multiply(float scalar, FloatVector2 vector)
        {
            float x = vector.X * scalar;
            float y = vector.Y * scalar;
            return new FloatVector2(x, y);
        }

        [SpecialName]
        public static FloatVector2 Multiply(FloatVector2 vector, float scalar)
        {
            float x = vector.X * scalar;
            float y = vector.Y * scalar;
            return new FloatVector2(x, y);
        }

        [SpecialName]
        public static FloatVector2 Divide(FloatVector2 vector, float scalar)
        {
            // Division follows IEEE float rules, so a zero scalar yields infinity or NaN instead
            // of throwing.
            float x = vector.X / scalar;
            float y = vector.Y / scalar;
            return new FloatVector2(x, y);
        }

        [SpecialName]
        public static bool Equality(FloatVector2 left, FloatVector2 right)
        {
            // Components are compared exactly, with no tolerance, so values that differ only in
            // the last bit are unequal.
            return left.X == right.X && left.Y == right.Y;
        }

        [SpecialName]
        public static bool Inequality(FloatVector2 left, FloatVector2 right)
        {
            return left.X != right.X || left.Y != right.Y;
        }

        public override bool Equals(object obj)
        {
            // Delegates to Equality so boxed and static comparisons agree; null or any other type
            // gives false.
            return obj is FloatVector2 && Equality((FloatVector2)obj, this);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode();
        }

        public static float LengthSquared(FloatVector2 vector)
        {
            return vector.X * vector.X + vector.Y * vector.Y;
        }

        public static float Distance(FloatVector2 left, FloatVector2 right)
        {
            // For (1, 1) and (4, 5) the difference is (-3, -4), its squared length is 25, and the
            // distance is 5.
            return Length(Subtract(left, right));
        }

        public static float Length(FloatVector2 vector)
        {
            return (float)Math.Sqrt(LengthSquared(vector));
        }

        public void Normalize()
        {
            // The squared length is checked first, so an exact zero vector returns before
            // Math.Sqrt and before any division.
            float length = X * X + Y * Y;
            if (length == 0f)
            {
                return;
            }
            length = (float)Math.Sqrt(length);
            // A vector shorter than 0.0001 is left unchanged instead of being scaled by a huge
            // reciprocal, so the result is not always unit length.
            if (length < 0.0001f)
            {
                return;
            }
            // The reciprocal is computed once and then applied to both components: for (3, 4) the
            // length is 5, the reciprocal is 0.2, and the result is (0.6, 0.8).
            length = 1f / length;
            X *= length;
            Y *= length;
        }

        public FloatVector2 Normalized()
        {
            FloatVector2 result = new FloatVector2(this);
            result.Normalize();
            return result;
        }

        public override string ToString()
        {
            return $"x:{X} y:{Y}";
        }
    }
}
