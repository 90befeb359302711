// Stand-in for UnityEngine.Events.UnityEventBase / UnityEvent / UnityEvent<T0> (Unity engine): runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        // Listeners added with AddListener; Instantiate gives clones a fresh event, so these are never copied.
        [NonSerialized] internal readonly List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners() => calls.Clear();

        // A snapshot, as Unity invokes the listeners present when Invoke starts. An exception stops the rest (as Unity).
        internal Delegate[] Snapshot() => calls.ToArray();
    }

    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c.Equals(call));

        public void Invoke()
        {
            foreach (var c in Snapshot()) ((UnityAction)c)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.RemoveAll(c => c.Equals(call));

        public void Invoke(T0 arg0)
        {
            foreach (var c in Snapshot()) ((UnityAction<T0>)c)(arg0);
        }
    }
}
