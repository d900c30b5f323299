/*
 * The helpers that drops and spawns use are tested here directly, with no engine scene. The tests
 * cover random count splits, weighted picks, chance rolls per slot and the splitting of a flag
 * set.
 */
using System.Linq;
using Rebellion.Item;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Rules the drops and spawns rest on: soul-piece drop splits, slot rolls, the modifier flag
    /// split.
    /// </summary>
    public class DropRuleTests
    {
        [Fact]
        public void MonstersAreSplitOverTheUsedSlotsWithAtLeastOneEach()
        {
            for (int i = 0; i < 50; i++)
            {
                // The split is random, so 50 runs check that 10 always comes out as 2 to 4 parts,
                // each at least 1, summing to 10.
                int[] parts = WeightedCountPicker.SplitIntoParts(10, 4);
                Assert.InRange(parts.Length, 2, 4);
                Assert.All(parts, p => Assert.True(p >= 1));
                Assert.Equal(10, parts.Sum());
            }

            // A count of 0 gives no parts at all.
            Assert.Empty(WeightedCountPicker.SplitIntoParts(0, 3));
        }

        [Fact]
        public void PickCountReadsTheCountOfTheDrawnEntry()
        {
            var picker = new WeightedCountPicker();
            picker.SetEntries(new[]
            {
                new SoulPiece_Count_Prob { SoulPieceCount = 3, SoulPieceProb = 0f },
                new SoulPiece_Count_Prob { SoulPieceCount = 7, SoulPieceProb = 1f },
            });
            // The entry with weight 0 is never drawn, so the count read back is always 7.
            Assert.Equal(7, picker.PickCount());
        }

        [Fact]
        public void SlotRollsAllSucceedLateAndNoneWithoutChance()
        {
            // Three slots at chance 6 all succeed; at chance 0, all four slots fail.
            Assert.Equal(3, ChanceRoller.RollSuccesses(3, 6, out var late));
            Assert.All(late, Assert.True);

            Assert.Equal(0, ChanceRoller.RollSuccesses(4, 0, out var none));
            Assert.Equal(4, none.Length);
            Assert.All(none, Assert.False);
        }

        [Fact]
        public void ModifierFlagSetSplitsIntoItsFlags()
        {
            var flags = (ItemFlag.Damage | ItemFlag.BulletCout).GetSetFlags().ToArray();
            // BulletCout is expected first, whatever order the two flags were combined in.
            Assert.Equal(new[] { ItemFlag.BulletCout, ItemFlag.Damage }, flags);
            Assert.Empty(((ItemFlag)0).GetSetFlags());
        }
    }
}
