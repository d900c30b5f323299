using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// A melee creep runs the state machine of ai/creep_melee.json: "Search" (Idle, SearchTarget, TraceTarget)
    /// until the Attack decision passes, then "Attack" (the Attack action), back to Search once out of reach.
    /// </summary>
    [Collection("Engine")]
    public class EnemyAiTests
    {
        [Fact]
        public void TheCreepSearchesUntilAnEnemyIsInReachThenAttacksIt()
        {
            P4Scene.Fresh();
            var creep = P4Scene.SpawnCreep(new Vector3(0, 0, 0));
            var brain = creep.GetComponent<AiBrain>();
            var aim = creep.GetComponent<AimTargetCmp>();

            Engine.RunFrames(30);
            Assert.Equal("Search", brain.Context.CurrentState.Name);
            Assert.True(aim.SearchEnabled);
            Assert.Null(aim.CurrentTarget);

            // An enemy within the weapon's search radius and the creep's attack range (1.5).
            var enemy = P4Scene.SpawnCreep(new Vector3(1, 0, 0), UnitKind.Hero);
            Engine.RunFrames(60);
            Assert.Same(enemy.Data, aim.CurrentTarget);
            Assert.Equal("Attack", brain.Context.CurrentState.Name);
            Assert.True(creep.GetComponent<StateMachineCmp>().IsFSMState(UnitState.Attack));
        }

        [Fact]
        public void TheCreepWalksToAnEnemyOutOfReachAttacksItAndFollowsWhenItLeaves()
        {
            P4Scene.Fresh();
            var creep = P4Scene.SpawnCreep(new Vector3(0, 0, 0));
            var enemy = P4Scene.SpawnCreep(new Vector3(4, 0, 0), UnitKind.Hero);
            enemy.GetComponent<AiBrain>().StopAi();
            // A creep of its own team is never a target.
            P4Scene.SpawnCreep(new Vector3(0, 3, 0)).GetComponent<AiBrain>().StopAi();
            var brain = creep.GetComponent<AiBrain>();
            var body = creep.GetComponent<Rigidbody2D>();

            // The search runs once a second (SearchTarget's default interval); Search's TraceTarget walks to it.
            Engine.RunFrames(90);
            Assert.Same(enemy.Data, creep.GetComponent<AimTargetCmp>().CurrentTarget);
            Assert.Equal("Search", brain.Context.CurrentState.Name);
            Assert.True(creep.GetComponent<StateMachineCmp>().IsFSMState(UnitState.Walk));
            Assert.True(body.velocity.x > 0 && body.velocity.y == 0);

            enemy.transform.position = creep.transform.position + new Vector3(1, 0, 0);
            Assert.True(Engine.RunUntil(() => brain.Context.CurrentState.Name == "Attack" && creep.GetComponent<StateMachineCmp>().IsFSMState(UnitState.Attack), 60));

            // Out of the attack range (1.5), still in the search radius: Attack goes back to Search, which follows it.
            enemy.transform.position = creep.transform.position + new Vector3(-4, 0, 0);
            Assert.True(Engine.RunUntil(() => brain.Context.CurrentState.Name == "Search" && body.velocity.x < 0, 180));
        }

        [Fact]
        public void WeightedTransitionsKeepOnlyNamedStatesAndAMissingDecisionAlwaysPasses()
        {
            P4Scene.Fresh();
            var creep = P4Scene.SpawnCreep(Vector3.zero);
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
            P4Scene.Fresh();
            var creep = P4Scene.SpawnCreep(Vector3.zero);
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
    }
}