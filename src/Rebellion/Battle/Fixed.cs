using System;

namespace Rebellion.Battle
{
    /// <summary>
    /// A fixed-point number for the deterministic battle: RawValue holds the value times 2^16.
    /// Sum adds, Difference subtracts, Product multiplies, Quotient divides; GreaterThan,
    /// IsLess (less than) and NotGreater (at most) compare; Opposite negates; Sin is sine and
    /// Cos cosine (radians); FromInteger makes one from a whole number, FromRaw from a raw
    /// value; ZeroValue is zero.
    /// </summary>
    public struct Fixed : IEquatable<Fixed>, IComparable<Fixed>
    {
        public const int FractionalBits = 16;
        /// <summary>
        /// One whole unit is 65536 raw, so the smallest step is 1/65536.
        /// </summary>
        private const long OneRaw = 1L << FractionalBits;

        public long RawValue;

        public static readonly Fixed Zero = new Fixed();
        public static readonly Fixed ZeroValue = Zero;
        public static readonly Fixed One = FromRaw(OneRaw);

        public static Fixed FromRaw(long raw) => new Fixed { RawValue = raw };

        /// <summary>
        /// The int is widened to long before the multiply, so 3 becomes raw 196608 without int
        /// overflow.
        /// </summary>
        public static Fixed Create(int value) => FromRaw(value * OneRaw);
        public static Fixed Create(float value) => FromNumber(value);
        /// <summary>
        /// Rounds to the nearest raw step: 0.05 times 65536 is 3276.8, stored as 3277, so the value
        /// read back is slightly above 0.05.
        /// </summary>
        public static Fixed FromNumber(double value) => FromRaw((long)Math.Round(value * OneRaw));
        public static Fixed FromValue(long value) => FromRaw(value * OneRaw);
        public static Fixed FromValue(float value) => FromNumber(value);
        public static Fixed FromInteger(long value) => FromValue(value);

        public static implicit operator Fixed(int value) => Create(value);

        public float ToFloat() => (float)RawValue / OneRaw;
        public double ToDouble() => (double)RawValue / OneRaw;

        public static Fixed Add(Fixed a, Fixed b) => FromRaw(a.RawValue + b.RawValue);
        public static Fixed Subtract(Fixed a, Fixed b) => FromRaw(a.RawValue - b.RawValue);
        /// <summary>
        /// Two raws multiplied carry 32 fraction bits and the shift drops 16: 1.5 (98304) times 2
        /// (131072) is 12884901888, shifted to 196608, which is 3. The raw product must fit in a
        /// long, and negative results round down.
        /// </summary>
        public static Fixed Multiply(Fixed a, Fixed b) => FromRaw((a.RawValue * b.RawValue) >> FractionalBits);
        /// <summary>
        /// The dividend is shifted up first so the quotient keeps 16 fraction bits: (196608
        /// &lt;&lt; 16) / 131072 is 98304, so 3 / 2 gives 1.5. Division truncates toward zero, and
        /// a zero divisor throws DivideByZeroException.
        /// </summary>
        public static Fixed Divide(Fixed a, Fixed b) => FromRaw((a.RawValue << FractionalBits) / b.RawValue);
        public static Fixed Negate(Fixed a) => FromRaw(-a.RawValue);

        public static Fixed Sum(Fixed a, Fixed b) => Add(a, b);
        public static Fixed Difference(Fixed a, Fixed b) => Subtract(a, b);
        public static Fixed Product(Fixed a, Fixed b) => Multiply(a, b);
        public static Fixed Quotient(Fixed a, Fixed b) => Divide(a, b);
        public static Fixed Opposite(Fixed a) => Negate(a);

        public static bool Equality(Fixed a, Fixed b) => a.RawValue == b.RawValue;
        public static bool Inequality(Fixed a, Fixed b) => a.RawValue != b.RawValue;
        public static bool LessThan(Fixed a, Fixed b) => a.RawValue < b.RawValue;
        public static bool NotLess(Fixed a, Fixed b) => a.RawValue >= b.RawValue;
        public static bool GreaterThan(Fixed a, Fixed b) => a.RawValue > b.RawValue;
        public static bool IsLess(Fixed a, Fixed b) => a.RawValue < b.RawValue;
        public static bool NotGreater(Fixed a, Fixed b) => a.RawValue <= b.RawValue;

        /// <summary>The square root by integer Newton steps; a negative value gives zero.</summary>
        public static Fixed Sqrt(Fixed a)
        {
            if (a.RawValue <= 0)
            {
                return Zero;
            }
            // Shifting the raw up by 16 lets the integer root land on the result's raw: for 4, raw
            // 262144 becomes 2^34, whose root 131072 is the raw of 2.
            ulong n = (ulong)a.RawValue << FractionalBits;
            ulong x = n;
            ulong y = (x + 1) / 2;
            // Each Newton step lowers x until it stops decreasing, leaving x at the floor of the
            // root; n is at least 65536 here, so x never reaches zero.
            while (y < x)
            {
                x = y;
                y = (x + n / x) / 2;
            }
            return FromRaw((long)x);
        }

        public static Fixed Sin(Fixed angle) => FromNumber(Math.Sin(angle.ToDouble()));
        public static Fixed Cos(Fixed angle) => FromNumber(Math.Cos(angle.ToDouble()));

        public static Fixed operator +(Fixed a, Fixed b) => Add(a, b);
        public static Fixed operator -(Fixed a, Fixed b) => Subtract(a, b);
        public static Fixed operator -(Fixed a) => Negate(a);
        public static Fixed operator *(Fixed a, Fixed b) => Multiply(a, b);
        public static Fixed operator /(Fixed a, Fixed b) => Divide(a, b);
        public static bool operator ==(Fixed a, Fixed b) => Equality(a, b);
        public static bool operator !=(Fixed a, Fixed b) => Inequality(a, b);
        public static bool operator <(Fixed a, Fixed b) => a.RawValue < b.RawValue;
        public static bool operator >(Fixed a, Fixed b) => a.RawValue > b.RawValue;
        public static bool operator <=(Fixed a, Fixed b) => a.RawValue <= b.RawValue;
        public static bool operator >=(Fixed a, Fixed b) => a.RawValue >= b.RawValue;

        public bool Equals(Fixed other) => RawValue == other.RawValue;
        public override bool Equals(object obj) => obj is Fixed other && Equals(other);
        public override int GetHashCode() => RawValue.GetHashCode();
        public int CompareTo(Fixed other) => RawValue.CompareTo(other.RawValue);
        /// <summary>
        /// Shows up to four decimals in invariant culture, so one raw step prints as 0.
        /// </summary>
        public override string ToString() => ToDouble().ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
    }
}
