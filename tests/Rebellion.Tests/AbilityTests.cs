/*
 * Tests spawned units' abilities: each test resets the scene (BattleScene.Fresh) or starts a run
 * (GameRun.Run), gets abilities through the unit's AbilityCmp, casts them, advances the engine by
 * frames and checks cooldown, cast conditions and the unit state an ability changes. Being in the
 * "Engine" collection keeps these tests from running in parallel with the other engine tests.
 */
using Rebellion.Abilities;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Creep 1002 gets "warcry" and "strike" of Abilities/creep_abilities.txt: a no-target ability
    /// with a one-second cooldown and a passive speed modifier, and a single-use enemy-target one
    /// with a cast range of 2.
    /// </summary>
    [Collection("Engine")]
    public class AbilityTests
    {
        [Fact]
        public void ACreepAbilityIsAddedCastCooledDownAndReleased()
        {
            BattleScene.Fresh();
            var creep = BattleScene.SpawnCreep(Vector3.zero, UnitKind.Creep, 1002);
            var abilities = creep.GetComponent<AbilityCmp>();
            var warcry = abilities.GetAbilityByName("warcry");
            Assert.NotNull(warcry);
            // Its passive modifier is on from the start: 1.5 + 1.
            Assert.Equal(2.5f, creep.Data.FindComponent<Speed2>().Value);

            Assert.True(warcry.CanDoAbility());
            warcry.CastNoTarget();
            Assert.True(warcry.IsCoolingDown());
            Assert.False(warcry.CanDoAbility());
            // Seventy frames are meant to outlast warcry's one-second cooldown.
            Engine.RunFrames(70);
            Assert.False(warcry.IsCoolingDown());
            Assert.True(warcry.CanDoAbility());

            // Removing the ability also drops its passive modifier, so speed falls back to the
            // base 1.5.
            abilities.RemoveAbility(warcry);
            Assert.Null(abilities.GetAbilityByName("warcry"));
            Assert.Equal(1.5f, creep.Data.FindComponent<Speed2>().Value);
        }

        [Fact]
        public void ATargetAbilityChecksTeamRangeAndItsCastLimit()
        {
            BattleScene.Fresh();
            var creep = BattleScene.SpawnCreep(Vector3.zero, UnitKind.Creep, 1002);
            // Spawned with the default kind, friend is a creep like the caster and so fails the
            // enemy-target check.
            var friend = BattleScene.SpawnCreep(new Vector3(1, 0, 0));
            var near = BattleScene.SpawnCreep(new Vector3(1.5f, 0, 0), UnitKind.Hero);
            var far = BattleScene.SpawnCreep(new Vector3(6, 0, 0), UnitKind.Hero);
            var strike = creep.GetComponent<AbilityCmp>().GetAbilityByName("strike");
            Assert.Same(strike, creep.GetComponent<AbilityCmp>().PrimaryAbility);

            // An enemy-target ability cannot be done without a target.
            Assert.False(strike.CanDoAbility());
            Assert.False(strike.CanDoAbility(friend.Data));
            // Far stands 6 away, beyond the cast range of 2; passing false on the next line skips
            // that range check.
            Assert.False(strike.CanDoAbility(far.Data));
            Assert.True(strike.CanDoAbility(far.Data, false));
            // Near, a hero 1.5 away, is an enemy within range 2.
            Assert.True(strike.CanDoAbility(near.Data));

            strike.CastOnUnit(near.Data);
            Engine.RunFrames(3);
            // After its single use the ability is not cooling down, yet it refuses a valid target:
            // the cast limit blocks it.
            Assert.False(strike.IsCoolingDown());
            Assert.False(strike.CanDoAbility(near.Data));
        }

        [Fact]
        public void AShootAbilityReleasedMidBurstGivesBackTheWeaponAndItsAim()
        {
            GameRun.Run();
            var hero = GameRun.Hero;
            // A burst of 3 shots 0.2 s apart that locks the aim, released by removing its ability mid-burst.
            var burst = new Ability3("burst", KVLib.KVParser.KV1.Parse("""
                "burst" { "AbilityBehavior" "BEHAVIOR_NO_TARGET" "OnAbilityStart" {
                    "MultipleShoot" { "Multiple" "3" "ShootInterval" "0.2" "LockShootDirect" "true" } } }
                """), hero.Data);
            hero.GetComponent<AbilityCmp>().AddAbility(burst);
            // The pistol's row (11002) fires no continuous shots.
            var pistol = hero.GetComponent<HeroWeaponCmp>().GetWeapon(0);
            burst.CastNoTarget();
            Engine.RunFrames(20);
            // Mid-burst, the pistol carries the burst's count of 3 and the aim is locked.
            Assert.Equal(3, pistol.ContinuousFireCount);
            Assert.False(hero.GetComponent<ModelCmp>().CanRotate);

            // Releasing the ability mid-burst must restore the pistol's own values (no continuous
            // shots) and free rotation and flipping.
            hero.GetComponent<AbilityCmp>().RemoveAbility(burst);
            Engine.RunFrames(120);
            Assert.Equal(0, pistol.ContinuousFireCount);
            Assert.Equal(0f, pistol.ContinuousFireChance);
            Assert.True(hero.GetComponent<ModelCmp>().CanRotate);
            Assert.True(hero.GetComponent<ModelCmp>().CanFlip);
        }
    }
}
