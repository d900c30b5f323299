/*
 * Tests for two message buses and the module locator. They check that listeners can be removed
 * through an equal delegate, that a message reaches only handlers whose type matches its data,
 * that one throwing observer does not stop delivery, and that the first module registered for a
 * type wins. The buses keep their listeners between tests, so each test uses message names of its
 * own.
 */
using System.Collections.Generic;
using Xunit;

namespace Rebellion.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Counts calls to Load; xUnit makes a new instance for each test, so it starts at 0.
        /// </summary>
        private int loads;
        private void Load() => loads++;

        [Fact]
        public void EventBusListenerRemovedThroughANewDelegateToTheSameMethod()
        {
            // ConfigManager registers Load under UPDATE_FINISH and later removes a new delegate to it.
            EventBus.RegisterMsg("EventTests_UPDATE_FINISH", new LoadCallback(Load));
            // Raise without data reaches the LoadCallback listener, making loads 1.
            EventBus.Raise("EventTests_UPDATE_FINISH");
            // A new delegate to the same method must match the earlier registration, or the
            // Broadcast below would raise loads to 2.
            EventBus.RemoveListener("EventTests_UPDATE_FINISH", new LoadCallback(Load));
            EventBus.Broadcast("EventTests_UPDATE_FINISH");
            Assert.Equal(1, loads);
        }

        [Fact]
        public void EventBusDataReachesOnlyListenersOfThatType()
        {
            var got = new List<int>();
            MessageHandler<int> handler = v => got.Add(v);
            // The int handler should receive only 7: "text" has the wrong type, the Raise carries
            // no int, and 8 is sent after Unregister.
            EventBus.Register("EventTests_GoldUpdate", handler);
            EventBus.Broadcast("EventTests_GoldUpdate", 7);
            EventBus.Broadcast("EventTests_GoldUpdate", "text");
            EventBus.Raise("EventTests_GoldUpdate");
            EventBus.Unregister("EventTests_GoldUpdate", handler);
            EventBus.Broadcast("EventTests_GoldUpdate", 8);
            Assert.Equal(new[] { 7 }, got);

            var actionGot = new List<int>();
            System.Action<int> action = v => actionGot.Add(v);
            // The Action path is checked the same way: 3 arrives, and 4 is raised after removal.
            EventBus.AddListener("EventTests_TicketUpdate", action);
            EventBus.Raise("EventTests_TicketUpdate", 3);
            EventBus.RemoveListener("EventTests_TicketUpdate", action);
            EventBus.Raise("EventTests_TicketUpdate", 4);
            Assert.Equal(new[] { 3 }, actionGot);
        }

        [Fact]
        public void NotificationCenterPostsReachLaterHandlersPastAFailingOne()
        {
            var log = new List<string>();
            // failing stays registered for both posts, so the test passes only if neither
            // PostNotification lets its exception out.
            NotificationCenter.ParamsHandler failing = args => throw new System.Exception("x");
            NotificationCenter.ParamsHandler counting = args => log.Add("args" + args.Length);
            NotificationCenter.AddObserver("EventTests.note", failing);
            NotificationCenter.AddObserver("EventTests.note", counting);
            NotificationCenter.PostNotification("EventTests.note", new object[] { 1, 2 });
            NotificationCenter.RemoveObserver("EventTests.note", counting);
            NotificationCenter.PostNotification("EventTests.note", new object[] { 3 });
            // There is only one entry because counting is removed before the second post.
            Assert.Equal(new[] { "args2" }, log);
        }

        [Fact]
        public void NotificationCenterNameTakesBothHandlerKinds()
        {
            var log = new List<string>();
            NotificationCenter.ParameterlessHandler bare = () => log.Add("bare");
            NotificationCenter.ParamsHandler withArgs = args => log.Add("args" + args.Length);
            NotificationCenter.AddObserver("EventTests.mixed", bare);
            NotificationCenter.AddObserver("EventTests.mixed", withArgs);
            NotificationCenter.PostNotification("EventTests.mixed");
            NotificationCenter.PostNotification("EventTests.mixed", new object[] { 1 });
            NotificationCenter.RemoveObserver("EventTests.mixed", bare);
            NotificationCenter.RemoveObserver("EventTests.mixed", withArgs);
            // Each post reaches only the handler kind that fits its arguments, giving bare then
            // args1.
            Assert.Equal(new[] { "bare", "args1" }, log);
        }
    }

    public class ModuleLocatorTests
    {
        private sealed class TestModule : GameModule { }

        [Fact]
        public void FirstRegisteredModuleStaysUntilUnregistered()
        {
            // Clears any TestModule left by an earlier test, so Get starts out null.
            ModuleLocator.Unregister<TestModule>();
            Assert.Null(ModuleLocator.Get<TestModule>());
            var first = new TestModule();
            ModuleLocator.Register(first);
            // A second Register does not replace the first module.
            ModuleLocator.Register(new TestModule());
            Assert.Same(first, ModuleLocator.Get<TestModule>());
            ModuleLocator.Unregister<TestModule>();
            Assert.Null(ModuleLocator.Get<TestModule>());
        }
    }
}
