using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// An event key identifier. Used in <see cref="EventDispatcher"/>
    /// </summary>
    public sealed class EventKey
    {
    }

    /// <summary>
    /// A simple event system that allows clients to subscribe to events with EventHandlers and broadcasts them using the System.EventArgs.
    /// </summary>
    public sealed class EventDispatcher
    {
        /// <summary>
        /// Holds one multicast delegate per key. Keys left without listeners are removed, so a
        /// stored value is never null. EventKey has no equality override, so keys match by
        /// reference.
        /// </summary>
        private readonly Dictionary<EventKey, Delegate> listeners = new Dictionary<EventKey, Delegate>();
        private Dictionary<EventKey, Delegate> pendingChanges = new Dictionary<EventKey, Delegate>();
        private List<EventKey> emptyKeys = new List<EventKey>();

        public void AddListener(EventKey key, Delegate listener)
        {

            listeners.TryGetValue(key, out Delegate existing);
            // Combining with a null existing delegate returns listener itself. A listener added
            // twice runs twice per dispatch. A delegate type different from the stored one makes
            // Combine throw.
            listeners[key] = Delegate.Combine(existing, listener);
        }

        public void RemoveListener(EventKey key, Delegate listener)
        {
            if (listeners.TryGetValue(key, out Delegate remaining))
            {
                // Remove drops only the last occurrence, so a listener added twice needs two
                // removals.
                remaining = Delegate.Remove(remaining, listener);

                if (remaining != null)
                {
                    listeners[key] = remaining;
                }
                else
                {
                    listeners.Remove(key);
                }
            }
        }

        /// <summary>
        /// Sent by an object with listeners when it gets deleted/deactivated/destroyed. Global cleanup of null listeners.
        /// </summary>
        /// <param name="target">Usually agent that starts the action. Used to clean up itself as a listener.</param>
        public void RemoveListenersForTarget(object target)
        {
            emptyKeys.Clear();                     //a list of events refenrences which have no listener anymore
            pendingChanges.Clear();                     //a list of event keys and there associated listeners all events affected by the deletion of a object’s function
            // A dictionary cannot change while it is enumerated, so edits are collected and
            // applied after the loop.
            foreach (KeyValuePair<EventKey, Delegate> entry in listeners)
            {                                        //FOR EACH event key and there related delegates (listeners)
                Delegate remaining = entry.Value;
                foreach (Delegate listener in entry.Value.GetInvocationList())
                {                                    //FOR EACH delegate of a specific key...
                    // Static methods have a null Target, so passing null removes every static
                    // listener.
                    if (listener.Target == target)
                    {        
                        // * is the callback from the object who will be detroyed 
                        remaining = Delegate.Remove(remaining, listener);
                    }
                }

                // Delegate.Remove returns the same instance when nothing matched, so unchanged
                // keys are skipped.
                if (ReferenceEquals(remaining, entry.Value))
                {
                    continue;
                }

                if (remaining != null)         //means we need to save the edits of the delegate
                {
                    pendingChanges.Add(entry.Key, remaining);
                }
                else
                {                                
                    emptyKeys.Add(entry.Key);    //remembering all the event keys which should be deleted bcs they don't have anymore listeners
                }
            }

            foreach (KeyValuePair<EventKey, Delegate> change in pendingChanges)
            {
                listeners[change.Key] = change.Value;
            }

            pendingChanges.Clear();
            foreach (EventKey emptyKey in emptyKeys)
            {
                listeners.Remove(emptyKey);
            }

            emptyKeys.Clear();
        }

        public void Dispatch(EventKey key, object sender, EventArgs args)
        {
            listeners.TryGetValue(key, out Delegate handlers);
            if (handlers != null)
            {
                object[] callArgs = new object[] { sender, args };
                // Listeners run in order with (sender, args) and must take two parameters these
                // values fit. A listener's exception arrives wrapped in TargetInvocationException,
                // and the remaining listeners do not run.
                handlers.DynamicInvoke(callArgs);
            }
        }

    }
}
