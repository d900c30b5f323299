using Xunit;

namespace Rebellion.Tests
{
    public class DamageInfoTests
    {
        [Fact]
        public void TotalFollowsTheBonusButNotALaterBase()
        {
            var damage = new DamageInfo(10f, 5f, false, DamageKind.Fire | DamageKind.IgnoreArmor);
            Assert.Equal(15f, damage.Total);
            Assert.True((damage.DamageType & DamageKind.IgnoreArmor) != 0);

            // A new base alone leaves the total; the next bonus change sums the new base.
            damage.BaseValue = 20f;
            Assert.Equal(15f, damage.Total);
            damage.BonusValue = 5f;
            Assert.Equal(15f, damage.Total);
            damage.BonusValue = 1f;
            Assert.Equal(21f, damage.Total);
        }
    }
}
