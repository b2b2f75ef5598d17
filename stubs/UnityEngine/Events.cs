// Stands in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent with the inspector's persistent calls and runtime listeners).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("host")]	// the console presses the button whose inspector call is the typed one

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();
        // The inspector's calls (a prefab file's "onClick = Method", or "Method(argument)"): a method of a script, by name, given the
        // event's arguments or the inspector's own one; Instantiate keeps them.
        internal readonly List<(Component target, string method, object argument)> m_Persistent = new List<(Component, string, object)>();
        public int GetPersistentEventCount() { return m_Persistent.Count; }
        public Object GetPersistentTarget(int index) { return m_Persistent[index].target; }
        public string GetPersistentMethodName(int index) { return m_Persistent[index].method; }
        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_Persistent.ToArray())
            {
                object[] a = call.argument != null ? new[] { call.argument } : args;
                if (Object.IsAlive(call.target)) call.target.GetType().GetMethod(call.method, Array.ConvertAll(a, x => x.GetType()))?.Invoke(call.target, a);
            }
        }
        public void RemoveAllListeners() { m_Listeners.Clear(); }
        protected void AddDelegate(Delegate d) { if (d != null) m_Listeners.Add(d); }
        protected void RemoveDelegate(Delegate d) { int i = m_Listeners.LastIndexOf(d); if (i >= 0) m_Listeners.RemoveAt(i); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }
        public void Invoke() { InvokePersistent(); foreach (Delegate d in m_Listeners.ToArray()) ((UnityAction)d)(); }
    }
    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (Delegate d in m_Listeners.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }
}
