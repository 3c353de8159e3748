// Stand-in for UnityEngine.Events (Unity engine core): UnityAction delegates and UnityEvent listener lists
// invoked in the order added, skipping those whose target object has been destroyed (runtime
// listeners; no serialized persistent listeners exist here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_calls = new List<Delegate>();
        internal void Add(Delegate call) { if (call != null) m_calls.Add(call); }
        internal void Remove(Delegate call) { m_calls.RemoveAll(d => d.Equals(call)); }
        internal Delegate[] Snapshot() { return m_calls.FindAll(d => !(d.Target is Object target) || target != null).ToArray(); }
        public void RemoveAllListeners() { m_calls.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (UnityAction d in Snapshot()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Snapshot()) d(arg0); }
    }
}
