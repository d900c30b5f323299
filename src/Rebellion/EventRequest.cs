/*
 * Message handed to a worker: an event name, optional event arguments and an ordered list of
 * parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class EventRequest
    {
        public string EventName;
        public EventArgs Args;
        public List<object> Parameters = new List<object>();
    }
}
