/*
 * Keeps one combined SearchContextCallback per event name in a dictionary. Subscribe adds a
 * callback to whatever is already stored, while each named property reads the stored value, null
 * when none, or replaces it outright. Both routes share one table, so setting a property drops
 * every earlier subscriber of that name.
 */
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// The named events of an agent. Actions raise them, decisions and abilities subscribe to
    /// them; an event is named by the property that raises it, e.g. "OnFinished".
    /// </summary>
    public class AiMemory
    {
        private readonly Dictionary<string, SearchContextCallback> events = new Dictionary<string, SearchContextCallback>();

        public void Subscribe(string eventName, SearchContextCallback callback)
        {
            // When no entry exists, TryGetValue leaves current null, and null + callback is just
            // callback, so the first subscriber needs no special case; subscribing the same
            // callback twice stores it twice.
            SearchContextCallback current;
            events.TryGetValue(eventName, out current);
            events[eventName] = current + callback;
        }

        private SearchContextCallback Get(string eventName)
        {
            // Returns null for a name never subscribed or set, so the caller must check before
            // invoking it.
            SearchContextCallback callback;
            events.TryGetValue(eventName, out callback);
            return callback;
        }

        private void Set(string eventName, SearchContextCallback callback)
        {
            // Overwrites rather than combines; setting null removes every callback under that
            // name.
            events[eventName] = callback;
        }

        /// <summary>
        /// Each key is its property's name exactly, case included, so onFailure, OnFail and
        /// OnFailed are three separate events.
        /// </summary>
        public SearchContextCallback OnActionFinished { get { return Get("OnActionFinished"); } set { Set("OnActionFinished", value); } }
        public SearchContextCallback OnDamaged { get { return Get("OnDamaged"); } set { Set("OnDamaged", value); } }
        public SearchContextCallback OnDoFailed { get { return Get("OnDoFailed"); } set { Set("OnDoFailed", value); } }
        public SearchContextCallback OnDoFinish { get { return Get("OnDoFinish"); } set { Set("OnDoFinish", value); } }
        public SearchContextCallback OnDoSuccess { get { return Get("OnDoSuccess"); } set { Set("OnDoSuccess", value); } }
        public SearchContextCallback OnFail { get { return Get("OnFail"); } set { Set("OnFail", value); } }
        public SearchContextCallback OnFailed { get { return Get("OnFailed"); } set { Set("OnFailed", value); } }
        public SearchContextCallback OnFinish { get { return Get("OnFinish"); } set { Set("OnFinish", value); } }
        public SearchContextCallback OnFinished { get { return Get("OnFinished"); } set { Set("OnFinished", value); } }
        public SearchContextCallback OnSearch { get { return Get("OnSearch"); } set { Set("OnSearch", value); } }
        public SearchContextCallback OnWakeFinished { get { return Get("OnWakeFinished"); } set { Set("OnWakeFinished", value); } }
        public SearchContextCallback onFailure { get { return Get("onFailure"); } set { Set("onFailure", value); } }
        public SearchContextCallback onNotMove { get { return Get("onNotMove"); } set { Set("onNotMove", value); } }
    }
}
