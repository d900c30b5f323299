/*
 * A two-word bit set over StatType values, whose equality and bitwise operators delegate to
 * BitField and BitSetOps. FromValue hands out one shared instance per stat from a static cache.
 */
using System;
using System.Collections.Generic;
using Rebellion;

namespace Rebellion
{
    public sealed class BitSet : BitField, IEquatable<BitSet>
    {
        public const int WordCount = 2;

        /// <summary>
        /// The cache is shared by all callers and is a plain Dictionary, so repeated FromValue
        /// calls for the same stat return the same instance.
        /// </summary>
        private static Dictionary<StatType, BitSet> cache = new Dictionary<StatType, BitSet>();

        /// <summary>
        /// This is built from StatType.None with isSet false, and FromValue returns it for the
        /// default stat instead of caching one.
        /// </summary>
        public static readonly BitSet Zero = new BitSet(StatType.None, false);

        private BitSet(int wordCount, int bit, bool isSet) : base(wordCount, bit,
            isSet)
        {
        }

        private BitSet(params ulong[] words) : base(words)
        {
        }

        /// <summary>
        /// This passes the literal 2 rather than WordCount, so the two must be kept equal by hand.
        /// </summary>
        private BitSet(StatType bit, bool isSet = true) : base(2, (int)bit, isSet)
        {
        }

        public BitSet() : base(2, 0, default(bool))
        {
        }

        public static bool operator ==(BitSet left, BitSet right)
        {
            // Casting left to BitField makes the compiler pick the BitField-level comparison;
            // without the cast this operator would call itself forever.
            return (BitField)left == right;
        }

        public static bool operator !=(BitSet left, BitSet right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public bool Equals(BitSet other)
        {
            return base.Equals((BitField)other);
        }

        public static BitSet operator &(BitSet left, BitSet right)
        {
            return BitSetOps<BitSet>.And(left, right);
        }

        public static BitSet operator |(BitSet left, BitSet right)
        {
            return BitSetOps<BitSet>.Or(left, right);
        }

        public static BitSet operator ~(BitSet left)
        {
            return BitSetOps<BitSet>.Not(left);
        }

        public static BitSet operator ^(BitSet left, BitSet right)
        {
            return BitSetOps<BitSet>.Xor(left, right);
        }

        public static BitSet operator <<(BitSet left, int shift)
        {
            return BitSetOps<BitSet>.ShiftLeft(left, shift);
        }

        public static BitSet operator >>(BitSet left, int shift)
        {
            return BitSetOps<BitSet>.ShiftRight(left, shift);
        }

        public static BitSet FromValue(StatType stat)
        {
            BitSet value;
            // The default stat never enters the cache and always maps to the shared Zero instance.
            if (stat == default(StatType))
            {
                value = Zero;
            }
            else if (!cache.TryGetValue(stat, out value))
            {
                value = new BitSet(stat, true);
                cache.Add(stat, value);
            }

            return value;
        }
    }
}
