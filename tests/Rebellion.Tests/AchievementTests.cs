/*
 * Checks that an AchievementGroup refuses a second achievement whose Id it already holds, and that
 * Sort orders what it keeps by Id.
 */
using Xunit;

namespace Rebellion.Tests
{
    public class AchievementTests
    {
        [Fact]
        public void AGroupKeepsEachAchievementOnceAndSortsById()
        {
            var group = new AchievementGroup(AchievementState.HasReceive);
            Assert.True(group.TryAdd(new AchievementDef { Id = 30 }));
            Assert.True(group.TryAdd(new AchievementDef { Id = 10 }));
            // Refusing the repeated Id 30 means four adds leave three items.
            Assert.False(group.TryAdd(new AchievementDef { Id = 30 }));
            Assert.True(group.TryAdd(new AchievementDef { Id = 20 }));

            group.Sort();

            Assert.Equal(3, group.GetCount());
            Assert.Equal(new[] { 10, 20, 30 }, group.Items.ConvertAll(d => d.Id));
        }
    }
}
