using Xunit;

namespace Rebellion.Tests
{
    public class BitSetTests
    {
        [Fact]
        public void StatFlagsCombineAndShiftAcrossBlocks()
        {
            var damage = BitSet.FromValue(StatType.Damage);
            var crit = BitSet.FromValue(StatType.CritChance);
            Assert.Same(damage, BitSet.FromValue(StatType.Damage));
            Assert.Equal(BitSet.Zero, BitSet.FromValue(StatType.None));

            var both = damage | crit;
            Assert.Equal(damage, both & damage);
            Assert.Equal(BitSet.Zero, damage & crit);
            Assert.Equal(crit, both ^ damage);

            // Bit 1 shifted by 64 lands in the second block, bit 1, and comes back intact.
            var moved = damage << 64;
            Assert.Equal(0UL, moved.Blocks[0]);
            Assert.Equal(2UL, moved.Blocks[1]);
            Assert.Equal(damage, moved >> 64);
            // Bit 1 shifted by 63 crosses the block boundary to bit 64.
            Assert.Equal(1UL, (damage << 63).Blocks[1]);
        }
    }
}
