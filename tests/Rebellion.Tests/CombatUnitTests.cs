/*
 * Checks CombatUnit's arithmetic on a creep built from fixed CreepData: crit scaling, armour
 * reduction, health held between zero and its ceiling, and Refresh restoring values from the data.
 */
using Xunit;

namespace Rebellion.Tests
{
    public class CombatUnitTests
    {
        private static CombatUnit NewCreep()
        {
            return new CombatUnit(new CreepData { Id = 1001, Health = 100, Damage = 40, CritMultiplier = 150, MovementSpeed = 1.5f });
        }

        [Fact]
        public void AHitGoesThroughCritArmourAndHealthToDeath()
        {
            var attacker = NewCreep();
            var defender = NewCreep();
            defender.Armor = 20;

            // The 40 damage times a crit multiplier of 150 percent gives 60; armour 20 then takes
            // a fifth off, so 48 lands and 100 health falls to 52.
            int crit = attacker.CalculateDamage(true);
            Assert.Equal(60, crit);
            Assert.Equal(48, defender.TakeDamage(crit));
            Assert.Equal(52, defender.Health);
            Assert.False(defender.IsDead());

            // The returned amount is the whole reduced hit; health stops at zero.
            Assert.Equal(320, defender.TakeDamage(400));
            Assert.Equal(0, defender.Health);
            Assert.True(defender.IsDead());
        }

        [Fact]
        public void HealingStopsAtTheCeilingAndRefreshRestoresTheData()
        {
            var unit = NewCreep();
            unit.TakeDamage(30);
            unit.Heal(1000);
            Assert.Equal(100, unit.Health);

            unit.Armor = 50;
            unit.Damage = 1;
            // Refresh sets armour back to zero and damage back to the data's 40, undoing both
            // changes made above.
            unit.Refresh();
            Assert.Equal(0, unit.Armor);
            Assert.Equal(40, unit.CalculateDamage());
            Assert.Equal(1001, unit.UnitId);
        }
    }
}
