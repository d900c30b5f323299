// Stands in for UnityEngine.Events: UnityEvent and UnityAction, the persistent calls a prefab holds (target object and method name), then the listeners in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener saved with a prefab or scene: a method, by name, of a component on the target object.</summary>
    [Serializable]
    public class PersistentCall
    {
        public GameObject target;
        public string methodName;
        /// <summary>The fixed object argument of a call whose method takes one (Unity's object mode); none: the event's own argument.</summary>
        public Object argument;

        internal void Invoke(object[] args)
        {
            if (target == null) return;
            if (argument != null) args = new object[] { argument };
            foreach (Component c in target.GetComponents<Component>())
            {
                foreach (var method in c.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    int count = method.GetParameters().Length;
                    if (method.Name != methodName || (count != 0 && count != args.Length)) continue;
                    method.Invoke(c, count == 0 ? null : args);
                    return;
                }
            }
            Debug.LogError("UnityEvent: no method " + methodName + " on " + target.name);
        }
    }

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();
        [SerializeField] protected List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                call.Invoke(args);
        }

        protected void Add(Delegate call)
        {
            if (call != null)
                listeners.Add(call);
        }

        protected void Remove(Delegate call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>A copy, so that a listener may add or remove listeners while it runs.</summary>
        protected Delegate[] Calls() => listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate call in Calls())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate call in Calls())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
