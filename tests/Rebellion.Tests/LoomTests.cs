using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Work handed to the frame loop: the Utils coroutine helper that the windows start.
    /// Loom holds no members that the game calls, so it has no job of its own to test.
    /// </summary>
    [Collection("Engine")]
    public class LoomTests
    {
        [Fact]
        public void WaitSecondsThenRunsItsCallbackOnceWhenItsWaitHasPassed()
        {
            EngineSetup.Fresh();
            // A window closes one second after its removal, as RemoveWeaponUI does.
            var window = new GameObject("Window").AddComponent<CoroutineHost>();
            float start = Time.time;
            int runs = 0;
            float ranAt = 0f;
            window.StartCoroutine(Utils.CoroutineHelper.WaitSecondsThen(1.0f, () => { runs++; ranAt = Time.time; }));
            Engine.RunUntil(() => Time.time >= start + 0.95f, 120);
            Assert.Equal(0, runs);
            Assert.True(Engine.RunUntil(() => runs > 0, 30));
            Assert.InRange(ranAt, start + 1f, start + 1f + 2f / 60f);
            Engine.RunFrames(60);
            Assert.Equal(1, runs);
        }
    }
}
