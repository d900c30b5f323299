using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// A melee creep runs the state machine of ai/creep_melee.json: "Search" (SearchTarget, MoveToAttackPoint)
    /// until the Attack decision passes, then "Attack" (the Attack action), back to Search once out of reach.
    /// </summary>
    [Collection("Engine")]
    public class EnemyAiTests
    {
        /// <summary>A new run, once the start room's doors are open; returns chapter 1-0's first Normal room.</summary>
        static Room NewRunAtTheNormalRoom(out MapLayout maps, out int index, out UnitController hero)
        {
            GameSceneSetup.NewRun();
            maps = MapSystem.Instance2.Maps;
            index = maps.RoomConfigs.FindIndex(r => r.Kind == MapCellType.Normal);
            hero = GameController.Instance.HeroEntity.GetController();
            Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
            return maps.GetRoom(index);
        }

        [Fact]
        public void TheRoomsCreepsWalkToTheHeroAttackInReachAndFollowWhenHeLeaves()
        {
            try
            {
                Room room = NewRunAtTheNormalRoom(out var maps, out int index, out var hero);
                // The hero walks into the Normal room once the start room's doors are open: its wave wakes.
                hero.transform.position = room.WorldBounds.center + new Vector2(-3, 0);
                Assert.True(Engine.RunUntil(() => maps.CurrentRoomIndex == index, 60));
                var creeps = room.Units.ToList();
                var start = creeps.ToDictionary(c => c, c => Vector2.Distance(c.transform.position, hero.transform.position));

                // Search finds the hero and MoveToAttackPoint walks to his side; in reach, Attack.
                UnitController attacker = null;
                Assert.True(Engine.RunUntil(() => (attacker = creeps.FirstOrDefault(c => c.GetComponent<AiBrain>().Context.CurrentState.Name == "Attack"
                    && c.GetComponent<StateMachineCmp>().IsFSMState(UnitState.Attack))) != null, 600));
                Assert.True(Vector2.Distance(attacker.transform.position, hero.transform.position) < start[attacker]);

                // The hero steps out of reach: Attack goes back to Search, which walks after him.
                hero.transform.position = room.WorldBounds.center + new Vector2(4, 0);
                float away = Vector2.Distance(attacker.transform.position, hero.transform.position);
                Assert.True(Engine.RunUntil(() => attacker.GetComponent<AiBrain>().Context.CurrentState.Name == "Search", 120));
                Assert.True(Engine.RunUntil(() => Vector2.Distance(attacker.transform.position, hero.transform.position) < away - 1, 300));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheRoomsCreepsHitTheHeroWithTheirSwingWhicheverSideHeStandsOn()
        {
            try
            {
                Room room = NewRunAtTheNormalRoom(out _, out _, out var hero);
                // Each swing that meets him (also in the 0.3 s after a hit, which refuses damage): from a creep on his right?
                var fromRight = new System.Collections.Generic.List<bool>();
                hero.GetComponent<HurtBaseCmp>().BeforeDamage += (attacker, info) =>
                    fromRight.Add(attacker.GetController().transform.position.x > hero.transform.position.x);
                int Left() => hero.Data.FindComponent<Health2>().Current + hero.Data.FindComponent<ArmorStats>().ArmorValue;
                int before = Left();

                // In the room's left part the creeps come from his right, swing to their left and hit; then from his left.
                hero.transform.position = room.WorldBounds.center + new Vector2(-3, 0);
                Assert.True(Engine.RunUntil(() => fromRight.Contains(true), 900));
                hero.transform.position = room.WorldBounds.center + new Vector2(4, 0);
                Assert.True(Engine.RunUntil(() => fromRight.Contains(false), 900));
                Assert.True(Left() < before);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void WeightedTransitionsKeepOnlyNamedStatesAndAMissingDecisionAlwaysPasses()
        {
            BattleScene.Fresh();
            var creep = BattleScene.SpawnCreep(Vector3.zero);
            var brain = creep.GetComponent<AiBrain>();
            brain.Text = new TextAsset(@"{ ""states"": [
                { ""name"": ""Idle"", ""actions"": [ { ""name"": ""Idle"" } ],
                  ""transitinos"": [ { ""nexts"": { ""Idle"": 2, ""Chase"": 1, ""Nowhere"": 5 }, ""priority"": 3 } ] },
                { ""name"": ""Chase"", ""actions"": [ { ""name"": ""Idle"" } ],
                  ""transitinos"": [ { ""next"": ""Idle"" } ] } ] }");
            // With the AI cleared, Init builds the states again from the Text asset.
            brain.ClearAI();
            brain.Init(creep.Data);

            var weighted = (Geometry.PrabilityTransition)brain.States[0].Transitions[0];
            Assert.Equal(new[] { brain.States[0], brain.States[1], null }, weighted.states);
            Assert.Equal(new[] { 2f, 1f, 0f }, weighted.prabilities);
            Assert.Equal(3, weighted.priority);
            var plain = (Geometry.Transition)brain.States[1].Transitions[0];
            Assert.IsType<Geometry.AlwaysAvailableNode>(plain.decision);
            Assert.Same(brain.States[0], plain.next);
            Assert.Same(brain.States[0], brain.Context.CurrentState);
        }

        [Fact]
        public void AChangeSpeedActionKeepsOneSpeedModifierOnWhileItsStateRuns()
        {
            BattleScene.Fresh();
            var creep = BattleScene.SpawnCreep(Vector3.zero);
            var brain = creep.GetComponent<AiBrain>();
            brain.Text = new TextAsset(@"{ ""states"": [ { ""name"": ""Rage"",
                ""actions"": [ { ""name"": ""ChangeSpeed"", ""speed_bonus"": 2, ""duration"": 1 } ],
                ""transitinos"": [] } ] }");
            brain.ClearAI();
            brain.Init(creep.Data);

            Engine.RunFrames(30);
            // Each tick adds the modifier again; the same one from the same caster replaces the last.
            Assert.Single(creep.GetComponent<UnitModifierCmp>().GetModifiers());
            Assert.Equal(3.5f, creep.Data.FindComponent<Speed2>().Value);
            brain.StopAi();
            Engine.RunFrames(90);
            Assert.Empty(creep.GetComponent<UnitModifierCmp>().GetModifiers());
            Assert.Equal(1.5f, creep.Data.FindComponent<Speed2>().Value);
        }

        /// <summary>A coin thief (creep/thief, ai/coin_thief) sent to a point walks there and stands once in reach of it.</summary>
        [Fact]
        public void AThiefSentToAPointStandsThere()
        {
            BattleScene.Fresh();
            var thief = Object.Instantiate(Resources.Load<GameObject>("creep/thief"), Vector3.zero, Quaternion.identity);
            thief.GetComponent<CreepCmp>().SetUnit(10079, UnitKind.Creep);
            thief.GetComponent<MoveToPointCmp>().SetPoint(new Vector3(2f, 0f, 0f));

            Engine.RunFrames(150);
            Assert.Equal(Vector2.zero, thief.GetComponent<Rigidbody2D>().velocity);
            Assert.InRange(Vector2.Distance(thief.transform.position, new Vector2(2f, 0f)), 0f, 0.3f);
        }
    }
}