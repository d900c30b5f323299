using System;
using System.Collections.Generic;

namespace Rebellion
{
    /// <summary>
    /// Holds one event object of each event type, made on first request.
    /// </summary>
    public class EventAggregator
    {
        public static readonly EventAggregator Instance = new EventAggregator();

        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            object found;
            if (!events.TryGetValue(typeof(TEvent), out found))
            {
                found = new TEvent();
                events.Add(typeof(TEvent), found);
            }
            return (TEvent)found;
        }
    }

    /// <summary>
    /// An event whose subscribers get the published payload, in the order they subscribed.
    /// </summary>
    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action) => subscribers.Add(action);

        public void Unsubscribe(Action<TPayload> action) => subscribers.Remove(action);

        public void Publish(TPayload payload)
        {
            foreach (var subscriber in subscribers.ToArray())
            {
                subscriber(payload);
            }
        }
    }

    /// <summary>
    /// Raised when the player has entered a new chapter and its maps are loaded.
    /// </summary>
    public class PlayerEnterNewChapterEvent : PubSubEvent<PlayerEnterNewChapterArgs>
    {
    }

    public class PlayerEnterNewChapterArgs : EventArgs
    {
    }
}
