using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>Faults met by use from the start.</summary>
    [Collection("Engine")]
    public class MetByUseTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>The basement first entered in a Game scene shows its souls, server gold, tickets and honor panel, and
        /// none of the run's HUD (gold, health, weapons, ornaments).</summary>
        [Fact]
        public void TheBasementShowsOnlyTheBasementsPanels()
        {
            BasementTests.EnterBasement();
            Transform ui = GameUI.Instance.transform;
            Assert.All(new[] { "TopPanel/Soul", "TopPanel/ServerGold", "TopPanel/Ticket", "TopPanel/Rongyao" }, p => Assert.True(ui.Find(p).gameObject.activeSelf));
            Assert.All(new[] { "TopPanel/Gold", "TopPanel/Health2", "TopPanel/Weapons", "OrnamentsPanel" }, p => Assert.False(ui.Find(p).gameObject.activeSelf, p));
        }
    }
}
