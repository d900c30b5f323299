/*
 * Stores a fixed-width set of bits as an array of 64-bit blocks, with block 0 holding bits 0 to
 * 63, and adds value equality, hashing, listing of set bits and a binary-string form. The bitwise
 * operators forward to BitSetOps<BitField>. Each of its methods builds a new block array as wide
 * as the left operand, then wraps it with the parameterless constructor followed by SetBlocks, so
 * operands are never modified. Shifts first move whole blocks and then carry the remaining bits
 * across block borders. Bits pushed past either end are dropped, so the width never changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class BitField : IEquatable<BitField>
    {
        public static int BitsPerBlock = 64;

        public int BitCount { get; protected set; }
        public int BlockCount { get; protected set; }
        public ulong[] Blocks { get; protected set; }

        /// <summary>
        /// Width is size blocks. With enable, only bit bitIndex is set: bitIndex 70 lands in block
        /// 1, bit 6. bitIndex must be below size*64.
        /// </summary>
        public BitField(int size, int bitIndex, bool enable)
        {
            BitCount = size * BitsPerBlock;
            BlockCount = size;
            Blocks = new ulong[size];
            // 设置初始所有位都为 0
            for (int j = 0; j < size; j++)
            {
                Blocks[j] = 0UL;
            }
            // 设置任意第 bitIndex 位
            if (enable)
            {
                int i = bitIndex / BitsPerBlock;
                int b = bitIndex % BitsPerBlock;
                Blocks[i] = (1UL << b);
            }
        }

        /// <summary>
        /// Keeps the passed array itself rather than a copy, so later writes to it show through.
        /// flags[0] is the low block, so new BitField(1UL, 4UL) has bits 0 and 66 set.
        /// </summary>
        public BitField(params ulong[] flags)
        {
            BitCount = flags.Length * BitsPerBlock;
            BlockCount = flags.Length;
            Blocks = flags;
        }

        /// <summary>
        /// Gives one empty block. BitSetOps calls this constructor through its new() constraint and
        /// then replaces the blocks.
        /// </summary>
        public BitField()
        {
            BitCount = BitsPerBlock;
            BlockCount = 1;
            Blocks = new ulong[1];
            Blocks[0] = 0;
        }

        /// <summary>
        /// Replaces width and contents together and, like the params constructor, keeps the
        /// caller's array by reference.
        /// </summary>
        public void SetBlocks(params ulong[] flags)
        {
            BitCount = flags.Length * BitsPerBlock;
            BlockCount = flags.Length;
            Blocks = flags;
        }

        /// <summary>
        /// Widths must match before any block is compared, so BitField(1UL) and BitField(1UL, 0UL)
        /// are unequal even though they hold the same set bits.
        /// </summary>
        public virtual bool Equals(BitField obj)
        {
            if (BitCount != obj.BitCount)
            {
                return false;
            }
            for (int j = 0; j < BlockCount; j++)
            {
                if (Blocks[j] != obj.Blocks[j])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is BitField && Equals((BitField)obj);
        }

        /// <summary>
        /// XORs the hash of each block. Equal fields have equal blocks and so equal hashes, but
        /// blocks {5, 5} and {0, 0} both hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            for (int j = 0; j < BlockCount; j++)
            {
                hash = hash ^ Blocks[j].GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Writes the highest bit first as BlockCount*64 characters with no separators, so new
        /// BitField(5UL) ends in ...0101.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            for (int j = BlockCount - 1; j > -1; j--)
            {
                var block = Blocks[j];
                for (int i = BitsPerBlock - 1; i > -1; i--)
                {
                    s += ((block >> i) & 1UL) == 0UL ? '0' : '1';
                }
            }
            return s;
        }

        private bool GetValue(int bitIndex)
        {
            int i = bitIndex / BitsPerBlock;
            int b = bitIndex % BitsPerBlock;
            // The cast to long keeps bit 63 testable: 1L << 63 is the sign bit, and the AND is
            // still non-zero when that bit is set.
            return (((long)Blocks[i] & (1L << b)) != 0L);
        }

        /// <summary>
        /// Scans every bit through GetValue, so indexes come out in ascending order, for example
        /// [0, 66] for new BitField(1UL, 4UL).
        /// </summary>
        public List<int> GetSetBits()
        {
            List<int> retval = new List<int>();
            for (int b = 0; b < BitCount; b++)
            {
                if (GetValue(b)) retval.Add(b);
            }
            return retval;
        }

        public static bool operator ==(BitField x, BitField y)
        {
            // Two nulls compare equal, and a single null gives false before Equals is reached.
            return object.ReferenceEquals(x, y) || (!object.ReferenceEquals(x, null) && !object.ReferenceEquals(y, null) && x.Equals(y));
        }

        public static bool operator !=(BitField x, BitField y)
        {
            return !(x == y);
        }

        /// <summary>
        /// The result takes x's width. y is indexed over x.BlockCount blocks, so it needs at least
        /// that many.
        /// </summary>
        public static BitField operator &(BitField x, BitField y)
        {
            return BitSetOps<BitField>.And(x, y);
        }

        public static BitField operator |(BitField x, BitField y)
        {
            return BitSetOps<BitField>.Or(x, y);
        }

        public static BitField operator ^(BitField x, BitField y)
        {
            return BitSetOps<BitField>.Xor(x, y);
        }

        /// <summary>
        /// Flips all BlockCount*64 bits, so ~new BitField() is all ones.
        /// </summary>
        public static BitField operator ~(BitField x)
        {
            return BitSetOps<BitField>.Not(x);
        }

        public static BitField operator <<(BitField x, int v)
        {
            return BitSetOps<BitField>.ShiftLeft(x, v);
        }

        public static BitField operator >>(BitField x, int v)
        {
            return BitSetOps<BitField>.ShiftRight(x, v);
        }

        /// <summary>
        /// Logs the two sample fields and each operator's result as bit strings. The 64-bit and
        /// 80-bit shifts move bits across the border between the two blocks.
        /// </summary>
        public static void LogFlagExamples()
        {
            BitField flagsA = new BitField(1UL, 4UL);
            BitField flagsB = new BitField(1UL, 2UL);
            var and = flagsA & flagsB;
            var or = flagsA | flagsB;
            var xor = flagsA ^ flagsB;
            var not = ~flagsA;
            var shiftedLeft1 = flagsA << 1;
            var shiftedRight1 = flagsA >> 1;
            var shiftedLeft64 = flagsA << 64;
            var shiftedRight64 = flagsA >> 64;
            var shiftedLeft80 = flagsA << 80;
            var shiftedRight80 = flagsA >> 80;

            Debug.Log("flagsex1: " + flagsA.ToString());
            Debug.Log("flagsex2: " + flagsB.ToString());
            Debug.Log("flagsex3: " + and.ToString());
            Debug.Log("flagsex4: " + or.ToString());
            Debug.Log("flagsex5: " + xor.ToString());
            Debug.Log("flagsex6: " + not.ToString());
            Debug.Log("flagsex7: " + shiftedLeft1.ToString());
            Debug.Log("flagsex8: " + shiftedRight1.ToString());
            Debug.Log("flagsex9: " + shiftedLeft64.ToString());
            Debug.Log("flagsex10: " + shiftedRight64.ToString());
            Debug.Log("flagsex11: " + shiftedLeft80.ToString());
            Debug.Log("flagsex12: " + shiftedRight80.ToString());
        }
    }

    /// <summary>
    /// The new() constraint is what lets each method create a T, so a subclass with a parameterless
    /// constructor gets results of its own type.
    /// </summary>
    public static class BitSetOps<T> where T : BitField, new()
    {

        public static T And(T x, T y)
        {
            ulong[] blocks = new ulong[x.BlockCount];
            for (int i = 0; i < x.BlockCount; i++)
            {
                blocks[i] = x.Blocks[i] & y.Blocks[i];
            }
            T result = new T();
            result.SetBlocks(blocks);
            return result;
        }

        public static T Or(T x, T y)
        {
            ulong[] blocks = new ulong[x.BlockCount];
            for (int i = 0; i < x.BlockCount; i++)
            {
                blocks[i] = x.Blocks[i] | y.Blocks[i];
            }
            T result = new T();
            result.SetBlocks(blocks);
            return result;
        }

        public static T Xor(T x, T y)
        {
            ulong[] blocks = new ulong[x.BlockCount];
            for (int i = 0; i < x.BlockCount; i++)
            {
                blocks[i] = x.Blocks[i] ^ y.Blocks[i];
            }
            T result = new T();
            result.SetBlocks(blocks);
            return result;
        }

        public static T Not(T x)
        {
            ulong[] blocks = new ulong[x.BlockCount];
            for (int i = 0; i < x.BlockCount; i++)
            {
                blocks[i] = ~x.Blocks[i];
            }
            T result = new T();
            result.SetBlocks(blocks);
            return result;
        }

        public static T ShiftLeft(T x, int n)
        {
            // For n = 70 on two blocks, i = 1 and j = 6. blocks[1] takes x.Blocks[0] and blocks[0]
            // becomes 0, then the carry loop sets blocks[1] to x.Blocks[0] << 6, with nothing
            // carried in.
            int i = n / BitField.BitsPerBlock;  // 整数部分
            int j = n % BitField.BitsPerBlock;  // 小数部分
            int k = x.BlockCount - 1;

            ulong[] blocks = new ulong[x.BlockCount];
            if (i > 0) // 整数位大于0
            {
                // 整数部分先移动(向右)
                for (int a = i - 1, b = k; b > a; b--)
                {
                    blocks[b] = x.Blocks[b - i];
                }
                // 整数部分前置0
                for (int a = 0; a < i; a++)
                {
                    blocks[a] = 0UL;
                }
            }
            else // 整数位等于0
            {
                Array.Copy(x.Blocks, blocks, x.BlockCount);
            }
            // 小数部分(有溢出风险)
            for (int a = k; a > 0; a--)
            {
                // Runs from the top block down so blocks[a-1] is read before it is shifted itself.
                // The j == 0 guard is needed because C# masks a ulong shift count to 6 bits, so >>
                // 64 would return the block unchanged instead of 0.
                blocks[a] = (blocks[a] << j) | (j == 0 ? 0UL : blocks[a - 1] >> (BitField.BitsPerBlock - j));
            }
            // Block 0 has no lower neighbour to carry from, so it is shifted alone after the loop.
            blocks[0] = (blocks[0] << j);

            T result = new T();
            result.SetBlocks(blocks);
            return result;
        }

        public static T ShiftRight(T x, int n)
        {
            // For n = 70 on two blocks, blocks[0] takes x.Blocks[1] and blocks[1] is zeroed, then
            // the carry loop leaves blocks[0] = x.Blocks[1] >> 6.
            int i = n / BitField.BitsPerBlock;  // 整数部分
            int j = n % BitField.BitsPerBlock;  // 小数部分

            ulong[] blocks = new ulong[x.BlockCount];
            int k = x.BlockCount - 1;
            if (i > 0) // 有整数位
            {
                // 整数部分先移动(向左)
                int kk = x.BlockCount - i;
                for (int a = 0; a < kk; a++)
                {
                    blocks[a] = x.Blocks[a + i];
                }
                // 整数部分后置0
                for (int a = kk; a < x.BlockCount; a++)
                {
                    blocks[a] = 0UL;
                }
            }
            else  // 整数位等于0
            {
                Array.Copy(x.Blocks, blocks, x.BlockCount);
            }
            // 小数部分(无溢出风险)
            for (int a = 0; a < k; a++)
            {
                // Runs from the bottom up so blocks[a+1] is still unshifted when read. The j == 0
                // guard avoids << 64, which C# treats as << 0.
                blocks[a] = (blocks[a] >> j) | (j == 0 ? 0UL : blocks[a + 1] << (BitField.BitsPerBlock - j));
            }
            // The top block has no upper neighbour, so its high j bits fill with zeros.
            blocks[k] = (blocks[k] >> j);

            T result = new T();
            result.SetBlocks(blocks);
            return result;
        }
    }

}
