/*
 * Keeps one combined delegate per event name: adding merges a handler into it, removing takes it
 * out and drops the name once empty, and raising casts the stored delegate to the raised signature
 * before calling it. The many Add, Register and Listen names are aliases of these operations.
 */
using System;
using System.Collections.Generic;

namespace Rebellion
{
    /// <summary>
    /// A listener of an event without data.
    /// </summary>
    public delegate void LoadCallback();

    /// <summary>
    /// A listener of an event with data.
    /// </summary>
    public delegate void MessageHandler<T>(T arg);

    /// <summary>
    /// Game-wide events by name. Listeners of one name all take the same data type; a raise with
    /// another type reaches none of them. A listener removed while an event runs still gets that
    /// event.
    /// </summary>
    public static class EventBus
    {
        private static readonly Dictionary<string, Delegate> listeners = new Dictionary<string, Delegate>();

        /// <summary>
        /// A missing name leaves current null, and combining null with the handler yields the
        /// handler alone; combining with a listener of another delegate type throws
        /// ArgumentException. A handler added twice runs twice.
        /// </summary>
        private static void Add(string eventName, Delegate handler)
        {
            Delegate current;
            listeners.TryGetValue(eventName, out current);
            listeners[eventName] = Delegate.Combine(current, handler);
        }

        /// <summary>
        /// Delegate.Remove takes out the last matching entry only; a handler never added changes
        /// nothing.
        /// </summary>
        private static void Remove(string eventName, Delegate handler)
        {
            Delegate current;
            if (!listeners.TryGetValue(eventName, out current))
            {
                return;
            }
            current = Delegate.Remove(current, handler);
            if (current == null)
            {
                listeners.Remove(eventName);
            }
            else
            {
                listeners[eventName] = current;
            }
        }

        /// <summary>
        /// Rebuilds the Action as a MessageHandler with the same target and method, so it combines
        /// with the name's other listeners, and an equal delegate is rebuilt at removal for
        /// RemoveListener&lt;T&gt; to match.
        /// </summary>
        private static MessageHandler<T> ToHandler<T>(Action<T> action)
        {
            return (MessageHandler<T>)Delegate.CreateDelegate(typeof(MessageHandler<T>), action.Target, action.Method);
        }

        public static void AddListener(string eventName, LoadCallback handler) => Add(eventName, handler);

        public static void RegisterMsg(string eventName, LoadCallback handler) => Add(eventName, handler);

        public static void RemoveListener(string eventName, LoadCallback handler) => Remove(eventName, handler);

        public static void Raise(string eventName)
        {
            Delegate current;
            // An unknown name does nothing; a listener that throws stops the ones after it.
            if (listeners.TryGetValue(eventName, out current))
            {
                (current as LoadCallback)?.Invoke();
            }
        }

        public static void Notify(string eventName) => Raise(eventName);

        public static void Broadcast(string eventName) => Raise(eventName);

        public static void Register<T>(string eventName, MessageHandler<T> handler) => Add(eventName, handler);

        public static void AddEvent<T>(string eventName, MessageHandler<T> handler) => Add(eventName, handler);

        public static void StartListening<T>(string eventName, MessageHandler<T> handler) => Add(eventName, handler);

        public static void AddListener<T>(string eventName, Action<T> handler) => Add(eventName, ToHandler(handler));

        public static void Unregister<T>(string eventName, MessageHandler<T> handler) => Remove(eventName, handler);

        public static void RemoveEvent<T>(string eventName, MessageHandler<T> handler) => Remove(eventName, handler);

        public static void StopListening<T>(string eventName, MessageHandler<T> handler) => Remove(eventName, handler);

        public static void RemoveListener<T>(string eventName, Action<T> handler) => Remove(eventName, ToHandler(handler));

        public static void Raise<T>(string eventName, T arg)
        {
            Delegate current;
            // T comes from the argument and must match exactly: with a MessageHandler<int>
            // registered, Raise("x", 5L) infers long and reaches nobody.
            if (listeners.TryGetValue(eventName, out current))
            {
                (current as MessageHandler<T>)?.Invoke(arg);
            }
        }

        public static void Broadcast<T>(string eventName, T arg) => Raise(eventName, arg);
    }
}
