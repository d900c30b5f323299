/*
 * Each test builds a new battle scene with BattleScene.Fresh, spawns its units, and hooks any
 * listeners before the first hit. It then sends DamageInfo through a hurt component and reads the
 * results off the components on the unit's Data: Health2, ArmorStats, ArmorTempStats or CritStats.
 * The "Engine" collection runs these tests one after another with the other engine tests, so two
 * tests never share one scene.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class DamageTests
    {
        [Fact]
        public void AHitTakesHealthAndALethalOneKillsAndTellsTheListeners()
        {
            BattleScene.Fresh();
            var attacker = BattleScene.SpawnCreep(new Vector3(0, 0, 0));
            var victim = BattleScene.SpawnCreep(new Vector3(1, 0, 0));
            var health = victim.Data.FindComponent<Health2>();
            var died = new List<Unit2>();
            // The handler is added before the first hit so that the lethal hit's Died event is
            // captured.
            victim.GetComponent<DeathComponent>().Died += died.Add;

            // Base 4 plus bonus 2 gives a total of 6, so the creep's 10 health drops to 4.
            var hit = new DamageInfo(4f, 2f, false, DamageKind.None);
            Assert.True(victim.GetComponent<HurtHealthCmp>().TakeDamage(attacker.Data, hit));
            Assert.Equal(6f, hit.Total);
            Assert.Equal(4, health.Current);
            Assert.Empty(died);

            // A hit of 9 against 4 remaining health stops health at 0, not at -5.
            Assert.True(victim.GetComponent<HurtHealthCmp>().TakeDamage(attacker.Data, new DamageInfo(9f, 0f, false, DamageKind.None)));
            Assert.Equal(0, health.Current);
            // The list holds the victim's Data exactly once, so one death raises Died once.
            Assert.Equal(new[] { victim.Data }, died);
            // A dead unit takes no more hits.
            Assert.False(victim.GetComponent<HurtHealthCmp>().TakeDamage(attacker.Data, new DamageInfo(1f, 0f, false, DamageKind.None)));
        }

        [Fact]
        public void HeroArmourTakesTheHitBeforeHealthTemporaryArmourFirst()
        {
            BattleScene.Fresh();
            var hero = BattleScene.SpawnHero(Vector3.zero);
            var creep = BattleScene.SpawnCreep(new Vector3(5, 0, 0));
            var health = hero.Data.FindComponent<Health2>();
            var armour = hero.Data.FindComponent<ArmorStats>();
            var temporary = hero.Data.FindComponent<ArmorTempStats>();
            var hurt = hero.GetComponent<HeroHurtCmp>();
            // The hero starts with 6 health and 3 armour; these are the numbers both hits below
            // are traced from.
            Assert.Equal(6, health.Current);
            Assert.Equal(3, armour.ArmorValue);

            // Temporary armour needs room: a modifier gives it a ceiling of 3, then a pickup adds 3.
            Assert.Equal(0, temporary.MaxTempArmor);
            // The ability is cast by the hero on himself, with its name as the last argument.
            var vest = new Abilities.Ability2(hero.Data, hero.Data, "vest");
            vest.SetProperty(StatType.MaxTempArmor, Abilities.AbilityOperation.Bonus, "3");
            // The ceiling only rises when the modifier is added; SetProperty alone leaves it at 0.
            hero.GetComponent<UnitModifierCmp>().AddModifier(vest);
            Assert.Equal(3, temporary.MaxTempArmor);
            hero.GetComponent<HeroCmp>().PickUpItem(new ChestReward { ItemType = Item.ItemKind.TempArmor }, Vector3.zero);
            Assert.Equal(3, temporary.TempArmorValue);

            // 4: the temporary armour soaks 3, the armour the last 1.
            Assert.True(hurt.TakeDamage(creep.Data, new DamageInfo(4f, 0f, false, DamageKind.Normal)));
            Assert.Equal(0, temporary.TempArmorValue);
            Assert.Equal(2, armour.ArmorValue);
            // Health stays at 6 because the temporary armour and the armour together cover the
            // whole 4.
            Assert.Equal(6, health.Current);

            // While the hurt tint runs (0.3 s) the hero takes no hit.
            Assert.False(hurt.TakeDamage(creep.Data, new DamageInfo(5f, 0f, false, DamageKind.Normal)));
            // At 60 frames a second, 30 frames are 0.5 s, which is past the 0.3 s tint.
            Engine.RunFrames(30);

            // 5: the armour soaks 2 and health takes 3.
            Assert.True(hurt.TakeDamage(creep.Data, new DamageInfo(5f, 0f, false, DamageKind.Normal)));
            Assert.Equal(0, armour.ArmorValue);
            // Health goes from 6 to 3.
            Assert.Equal(3, health.Current);
        }

        [Fact]
        public void CritRollsOnTheHeroAndWeaponChanceAndTheCriticalStateForcesIt()
        {
            BattleScene.Fresh();
            var hero = BattleScene.SpawnHero(Vector3.zero);
            var creep = BattleScene.SpawnCreep(new Vector3(5, 0, 0));
            var crit = hero.GetComponent<CritCmp>();
            var stats = hero.Data.FindComponent<CritStats>();
            // The hero's 5 plus the pistol's 5.
            Assert.Equal(10, stats.Chance);
            Assert.Equal(200, crit.GetCritMultiplier());

            var sure = new Abilities.Ability2(hero.Data, hero.Data, "sure");
            // Constant 100 brings the chance to 105, not 110: the hero's 5 is replaced and the
            // pistol's 5 stays.
            sure.SetProperty(StatType.CritChance, Abilities.AbilityOperation.Constant, "100");
            hero.GetComponent<UnitModifierCmp>().AddModifier(sure);
            Assert.Equal(105, stats.Chance);
            for (int i = 0; i < 20; i++)
                Assert.True(crit.IsCritical());
            hero.GetComponent<UnitModifierCmp>().RemoveModifier(sure);
            Assert.Equal(10, stats.Chance);

            // A unit without crit stats never crits, even in the Critical state; with them, that
            // state forces the crit whatever the chance.
            var creepCrit = creep.gameObject.AddComponent<CritCmp>();
            creepCrit.Init(creep.Data);
            Assert.False(creepCrit.IsCritical());
            creep.SetState(UnitState2.Critical);
            Assert.False(creepCrit.IsCritical());
            hero.SetState(UnitState2.Critical);
            // The chance is set to 0 so that only the Critical state can make this roll crit.
            stats.Chance = 0;
            Assert.True(crit.IsCritical());
        }

        [Fact]
        public void AnUndeadOrNoPopupHitLeavesOneHealthAndKillsNobody()
        {
            BattleScene.Fresh();
            // The attacker is a creep spawned with UnitKind.Hero as its kind.
            var attacker = BattleScene.SpawnCreep(new Vector3(5, 0, 0), UnitKind.Hero);
            var victim = BattleScene.SpawnCreep(Vector3.zero);
            var health = victim.Data.FindComponent<Health2>();
            var killers = new List<Unit2>();
            victim.GetComponent<DeathComponent>().KilledBy += (unit, killer) => killers.Add(killer);
            var hurt = victim.GetComponent<HurtHealthCmp>();

            // A hit without its popup cannot kill.
            Assert.True(hurt.TakeDamage(attacker.Data, new DamageInfo(50f, 0f, false, DamageKind.Normal, false)));
            Assert.Equal(1, health.Current);
            // Healing 3 takes health from 1 to 4, so the undead check starts from a known value.
            victim.GetComponent<HealthCmp>().Heal(3, false);
            Assert.Equal(4, health.Current);

            victim.SetState(UnitState2.Undead);
            Assert.True(hurt.TakeDamage(attacker.Data, new DamageInfo(50f, 0f, false, DamageKind.Normal)));
            Assert.Equal(1, health.Current);
            Assert.Empty(killers);

            victim.ResetState(UnitState2.Undead);
            // With the state removed, the same 50 damage now takes health to 0.
            Assert.True(hurt.TakeDamage(attacker.Data, new DamageInfo(50f, 0f, false, DamageKind.Normal)));
            Assert.Equal(0, health.Current);
            // A creep killed by a non-hero is credited to the attacker's owner, here none.
            Assert.Equal(new Unit2[] { null }, killers);
            // After the killing hit, the unit's Data still reads as active.
            Assert.True(victim.Data.IsActive);
        }
    }
}
