/*
 * Two engine tests drive UnitModifierCmp with Ability2 modifiers, each set up through SetProperty
 * or SetState before AddModifier. The first checks that flat and percent move-speed bonuses
 * combine and fall back as each is removed, and that a timed damage immunity blocks hits until
 * frames run past its duration. The second checks that adds are refused while the component is
 * Locked or the unit's IsActive flag is set, and that a same-key modifier replaces the earlier
 * one.
 */
using Rebellion.Abilities;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Modifiers on a unit's UnitModifierCmp change its stats and states while they are on, and
    /// the stats come back when they are taken off or run out.
    /// </summary>
    [Collection("Engine")]
    public class ModifierTests
    {
        [Fact]
        public void AModifierChangesSpeedAndImmunityUntilItIsRemovedOrExpires()
        {
            BattleScene.Fresh();
            var creep = BattleScene.SpawnCreep(Vector3.zero);
            var attacker = BattleScene.SpawnCreep(new Vector3(5, 0, 0), UnitKind.Hero);
            var modifiers = creep.GetComponent<UnitModifierCmp>();
            var speed = creep.Data.FindComponent<Speed2>();
            Assert.Equal(1.5f, speed.Value);

            var haste = new Ability2(creep.Data, creep.Data, "haste");
            haste.SetProperty(StatType.MoveSpeed, AbilityOperation.Bonus, "0.5");
            modifiers.AddModifier(haste);
            Assert.Equal(2f, speed.Value);
            var rush = new Ability2(creep.Data, creep.Data, "rush");
            rush.SetProperty(StatType.MoveSpeed, AbilityOperation.BonusPercent, "100");
            modifiers.AddModifier(rush);
            // The sums of all modifiers: (base + bonus) * (1 + 100%) = (1.5 + 0.5) * 2.
            Assert.Equal(4f, speed.Value);

            modifiers.RemoveModifier(haste);
            // Only rush is left: 1.5 * (1 + 100%) = 3.
            Assert.Equal(3f, speed.Value);
            modifiers.RemoveModifier(rush);
            Assert.Equal(1.5f, speed.Value);

            // A timed immunity turns hits away until its duration has run.
            var shield = new Ability2(creep.Data, creep.Data, "shield");
            shield.SetState(UnitState2.DamageImmue, true);
            shield.DurationSeconds = 0.5f;
            modifiers.AddModifier(shield);
            var hurt = creep.GetComponent<HurtHealthCmp>();
            // TakeDamage returns false while the immunity state is on, so the hit is turned away.
            Assert.False(hurt.TakeDamage(attacker.Data, new DamageInfo(1f, 0f, false, DamageKind.None)));
            // These frames must carry game time past the shield's 0.5 seconds for the asserts
            // below to hold.
            Engine.RunFrames(40);
            // On expiry the modifier leaves the list and its state is cleared.
            Assert.Empty(modifiers.GetModifiers());
            Assert.False(creep.Data.HasStatus(UnitState2.DamageImmue));
            Assert.True(hurt.TakeDamage(attacker.Data, new DamageInfo(1f, 0f, false, DamageKind.None)));
        }

        [Fact]
        public void ALockedOrDeadUnitTakesNoModifierAndAnEqualOneReplacesTheOld()
        {
            BattleScene.Fresh();
            var creep = BattleScene.SpawnCreep(Vector3.zero);
            var modifiers = creep.GetComponent<UnitModifierCmp>();
            var speed = creep.Data.FindComponent<Speed2>();

            // While Locked, AddModifier drops the modifier instead of storing it.
            modifiers.Locked = true;
            var haste = new Ability2(creep.Data, creep.Data, "haste");
            haste.SetProperty(StatType.MoveSpeed, AbilityOperation.Bonus, "1");
            modifiers.AddModifier(haste);
            Assert.Empty(modifiers.GetModifiers());
            modifiers.Locked = false;

            // A dead unit takes none either.
            creep.Data.IsActive = true;
            modifiers.AddModifier(haste);
            Assert.Empty(modifiers.GetModifiers());
            // The flag is reset here so the following adds are accepted.
            creep.Data.IsActive = false;

            // The same key from the same caster replaces the one before it.
            modifiers.AddModifier(haste);
            var haste2 = new Ability2(creep.Data, creep.Data, "haste");
            haste2.SetProperty(StatType.MoveSpeed, AbilityOperation.Bonus, "2");
            modifiers.AddModifier(haste2);
            Assert.Equal(new[] { haste2 }, modifiers.GetModifiers());
            // Only haste2's bonus counts: 1.5 + 2 = 3.5, and the earlier +1 is gone.
            Assert.Equal(3.5f, speed.Value);
        }
    }
}
