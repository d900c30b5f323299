using System.Reflection;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The hero's stat stores: modifiers move the caps, and a stored value changed behind the
    /// store's back is put back from the salted copy.
    /// </summary>
    [Collection("Engine")]
    public class StatTests
    {
        [Fact]
        public void ModifiersMoveTheHeroCapsAndATamperedValueIsRestored()
        {
            BattleScene.Fresh();
            var hero = BattleScene.SpawnHero(Vector3.zero);
            var health = hero.Data.FindComponent<Health2>();
            var armour = hero.Data.FindComponent<ArmorStats>();
            var modifiers = hero.GetComponent<UnitModifierCmp>();
            Assert.Equal(6, health.Max);

            // A higher max health does not heal; a lower one cuts the current value.
            var tough = new Abilities.Ability2(hero.Data, hero.Data, "tough");
            tough.SetProperty(StatType.MaxHealth, Abilities.AbilityOperation.Bonus, "2");
            modifiers.AddModifier(tough);
            Assert.Equal(8, health.Max);
            Assert.Equal(6, health.Current);
            var frail = new Abilities.Ability2(hero.Data, hero.Data, "frail");
            frail.SetProperty(StatType.MaxHealth, Abilities.AbilityOperation.Percent, "50");
            modifiers.AddModifier(frail);
            Assert.Equal(4, health.Max);
            Assert.Equal(4, health.Current);
            modifiers.RemoveModifier(frail);
            modifiers.RemoveModifier(tough);
            Assert.Equal(6, health.Max);
            Assert.Equal(4, health.Current);

            // A higher armour cap fills the armour up to it.
            armour.ArmorValue = 1;
            var plate = new Abilities.Ability2(hero.Data, hero.Data, "plate");
            plate.SetProperty(StatType.MaxArmor, Abilities.AbilityOperation.Bonus, "1");
            modifiers.AddModifier(plate);
            Assert.Equal(4, armour.MaxArmor);
            Assert.Equal(4, armour.ArmorValue);

            // A memory edit of the stored health is undone on the next read.
            typeof(Health2).GetField("storedValue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(health, 999);
            Assert.Equal(4, health.Current);
        }
    }
}
