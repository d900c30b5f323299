using System;

namespace Rebellion.Battle
{
    /// <summary>
    /// A fixed-point number for the deterministic battle: HDBNHKIEPKM holds the value times 2^16.
    /// The obfuscated names stand for: CGGOAEGPNFP add, LHFBHKPLINE subtract, DCEMHCHKFGO multiply,
    /// LFNPJCBMGOB divide, GPCAPFOPCBO greater than, LDAHDFDKLGJ less than, LOJDOAIHJCM at most,
    /// EENGDLELFPG negate, BICCJOPOEDE sine and MFCLOJPIPNP cosine (radians), BJAFGEAIBCA from a
    /// whole number, DLHGKIAKPJG from a raw value, BKAIDFANOBF zero.
    /// </summary>
    public struct Fixed : IEquatable<Fixed>, IComparable<Fixed>
    {
        public const int FractionalBits = 16;
        private const long OneRaw = 1L << FractionalBits;

        public long HDBNHKIEPKM;

        public static readonly Fixed Zero = new Fixed();
        public static readonly Fixed BKAIDFANOBF = Zero;
        public static readonly Fixed One = DLHGKIAKPJG(OneRaw);

        public static Fixed DLHGKIAKPJG(long raw) => new Fixed { HDBNHKIEPKM = raw };

        public static Fixed Create(int value) => DLHGKIAKPJG(value * OneRaw);
        public static Fixed Create(float value) => FromNumber(value);
        public static Fixed FromNumber(double value) => DLHGKIAKPJG((long)Math.Round(value * OneRaw));
        public static Fixed FromValue(long value) => DLHGKIAKPJG(value * OneRaw);
        public static Fixed FromValue(float value) => FromNumber(value);
        public static Fixed BJAFGEAIBCA(long value) => FromValue(value);

        public static implicit operator Fixed(int value) => Create(value);

        public float ToFloat() => (float)HDBNHKIEPKM / OneRaw;
        public double ToDouble() => (double)HDBNHKIEPKM / OneRaw;

        public static Fixed Add(Fixed a, Fixed b) => DLHGKIAKPJG(a.HDBNHKIEPKM + b.HDBNHKIEPKM);
        public static Fixed Subtract(Fixed a, Fixed b) => DLHGKIAKPJG(a.HDBNHKIEPKM - b.HDBNHKIEPKM);
        public static Fixed Multiply(Fixed a, Fixed b) => DLHGKIAKPJG((a.HDBNHKIEPKM * b.HDBNHKIEPKM) >> FractionalBits);
        public static Fixed Divide(Fixed a, Fixed b) => DLHGKIAKPJG((a.HDBNHKIEPKM << FractionalBits) / b.HDBNHKIEPKM);
        public static Fixed Negate(Fixed a) => DLHGKIAKPJG(-a.HDBNHKIEPKM);

        public static Fixed CGGOAEGPNFP(Fixed a, Fixed b) => Add(a, b);
        public static Fixed LHFBHKPLINE(Fixed a, Fixed b) => Subtract(a, b);
        public static Fixed DCEMHCHKFGO(Fixed a, Fixed b) => Multiply(a, b);
        public static Fixed LFNPJCBMGOB(Fixed a, Fixed b) => Divide(a, b);
        public static Fixed EENGDLELFPG(Fixed a) => Negate(a);

        public static bool Equality(Fixed a, Fixed b) => a.HDBNHKIEPKM == b.HDBNHKIEPKM;
        public static bool Inequality(Fixed a, Fixed b) => a.HDBNHKIEPKM != b.HDBNHKIEPKM;
        public static bool LessThan(Fixed a, Fixed b) => a.HDBNHKIEPKM < b.HDBNHKIEPKM;
        public static bool NotLess(Fixed a, Fixed b) => a.HDBNHKIEPKM >= b.HDBNHKIEPKM;
        public static bool GPCAPFOPCBO(Fixed a, Fixed b) => a.HDBNHKIEPKM > b.HDBNHKIEPKM;
        public static bool LDAHDFDKLGJ(Fixed a, Fixed b) => a.HDBNHKIEPKM < b.HDBNHKIEPKM;
        public static bool LOJDOAIHJCM(Fixed a, Fixed b) => a.HDBNHKIEPKM <= b.HDBNHKIEPKM;

        /// <summary>The square root by integer Newton steps; a negative value gives zero.</summary>
        public static Fixed Sqrt(Fixed a)
        {
            if (a.HDBNHKIEPKM <= 0)
            {
                return Zero;
            }
            ulong n = (ulong)a.HDBNHKIEPKM << FractionalBits;
            ulong x = n;
            ulong y = (x + 1) / 2;
            while (y < x)
            {
                x = y;
                y = (x + n / x) / 2;
            }
            return DLHGKIAKPJG((long)x);
        }

        public static Fixed BICCJOPOEDE(Fixed angle) => FromNumber(Math.Sin(angle.ToDouble()));
        public static Fixed MFCLOJPIPNP(Fixed angle) => FromNumber(Math.Cos(angle.ToDouble()));

        public static Fixed operator +(Fixed a, Fixed b) => Add(a, b);
        public static Fixed operator -(Fixed a, Fixed b) => Subtract(a, b);
        public static Fixed operator -(Fixed a) => Negate(a);
        public static Fixed operator *(Fixed a, Fixed b) => Multiply(a, b);
        public static Fixed operator /(Fixed a, Fixed b) => Divide(a, b);
        public static bool operator ==(Fixed a, Fixed b) => Equality(a, b);
        public static bool operator !=(Fixed a, Fixed b) => Inequality(a, b);
        public static bool operator <(Fixed a, Fixed b) => a.HDBNHKIEPKM < b.HDBNHKIEPKM;
        public static bool operator >(Fixed a, Fixed b) => a.HDBNHKIEPKM > b.HDBNHKIEPKM;
        public static bool operator <=(Fixed a, Fixed b) => a.HDBNHKIEPKM <= b.HDBNHKIEPKM;
        public static bool operator >=(Fixed a, Fixed b) => a.HDBNHKIEPKM >= b.HDBNHKIEPKM;

        public bool Equals(Fixed other) => HDBNHKIEPKM == other.HDBNHKIEPKM;
        public override bool Equals(object obj) => obj is Fixed other && Equals(other);
        public override int GetHashCode() => HDBNHKIEPKM.GetHashCode();
        public int CompareTo(Fixed other) => HDBNHKIEPKM.CompareTo(other.HDBNHKIEPKM);
        public override string ToString() => ToDouble().ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
    }
}
