using System.Collections.Generic;
using Xunit;

namespace Rebellion.Tests
{
    public class EventTests
    {
        private int loads;
        private void Load() => loads++;

        [Fact]
        public void EventBusListenerRemovedThroughANewDelegateToTheSameMethod()
        {
            // ConfigManager registers Load under UPDATE_FINISH and later removes a new delegate to it.
            EventBus.RegisterMsg("P3_UPDATE_FINISH", new LoadCallback(Load));
            EventBus.Raise("P3_UPDATE_FINISH");
            EventBus.RemoveListener("P3_UPDATE_FINISH", new LoadCallback(Load));
            EventBus.EJLEMEMOEPL("P3_UPDATE_FINISH");
            Assert.Equal(1, loads);
        }

        [Fact]
        public void EventBusDataReachesOnlyListenersOfThatType()
        {
            var got = new List<int>();
            MessageHandler<int> handler = v => got.Add(v);
            EventBus.Register("P3_GoldUpdate", handler);
            EventBus.EJLEMEMOEPL("P3_GoldUpdate", 7);
            EventBus.EJLEMEMOEPL("P3_GoldUpdate", "text");
            EventBus.Raise("P3_GoldUpdate");
            EventBus.Unregister("P3_GoldUpdate", handler);
            EventBus.EJLEMEMOEPL("P3_GoldUpdate", 8);
            Assert.Equal(new[] { 7 }, got);

            var actionGot = new List<int>();
            System.Action<int> action = v => actionGot.Add(v);
            EventBus.AddListener("P3_TicketUpdate", action);
            EventBus.Raise("P3_TicketUpdate", 3);
            EventBus.RemoveListener("P3_TicketUpdate", action);
            EventBus.Raise("P3_TicketUpdate", 4);
            Assert.Equal(new[] { 3 }, actionGot);
        }

        [Fact]
        public void NotificationCenterPostsReachLaterHandlersPastAFailingOne()
        {
            var log = new List<string>();
            NotificationCenter.ParamsHandler failing = args => throw new System.Exception("x");
            NotificationCenter.ParamsHandler counting = args => log.Add("args" + args.Length);
            NotificationCenter.AddObserver("p3.note", failing);
            NotificationCenter.AddObserver("p3.note", counting);
            NotificationCenter.PostNotification("p3.note", new object[] { 1, 2 });
            NotificationCenter.RemoveObserver("p3.note", counting);
            NotificationCenter.PostNotification("p3.note", new object[] { 3 });
            Assert.Equal(new[] { "args2" }, log);
        }

        [Fact]
        public void NotificationCenterNameTakesBothHandlerKinds()
        {
            var log = new List<string>();
            NotificationCenter.ParameterlessHandler bare = () => log.Add("bare");
            NotificationCenter.ParamsHandler withArgs = args => log.Add("args" + args.Length);
            NotificationCenter.AddObserver("p3.mixed", bare);
            NotificationCenter.AddObserver("p3.mixed", withArgs);
            NotificationCenter.PostNotification("p3.mixed");
            NotificationCenter.PostNotification("p3.mixed", new object[] { 1 });
            NotificationCenter.RemoveObserver("p3.mixed", bare);
            NotificationCenter.RemoveObserver("p3.mixed", withArgs);
            Assert.Equal(new[] { "bare", "args1" }, log);
        }
    }

    public class ModuleLocatorTests
    {
        private sealed class TestModule : GameModule { }

        [Fact]
        public void FirstRegisteredModuleStaysUntilUnregistered()
        {
            ModuleLocator.Unregister<TestModule>();
            Assert.Null(ModuleLocator.Get<TestModule>());
            var first = new TestModule();
            ModuleLocator.Register(first);
            ModuleLocator.Register(new TestModule());
            Assert.Same(first, ModuleLocator.Get<TestModule>());
            ModuleLocator.Unregister<TestModule>();
            Assert.Null(ModuleLocator.Get<TestModule>());
        }
    }
}
