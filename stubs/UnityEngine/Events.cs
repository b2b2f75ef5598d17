// Stands in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent with the inspector's persistent calls and runtime listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();
        // The inspector's calls (a prefab file's "onClick = Method"): a method of a script, by name; Instantiate keeps them.
        internal readonly List<KeyValuePair<Component, string>> m_Persistent = new List<KeyValuePair<Component, string>>();
        public int GetPersistentEventCount() { return m_Persistent.Count; }
        public Object GetPersistentTarget(int index) { return m_Persistent[index].Key; }
        public string GetPersistentMethodName(int index) { return m_Persistent[index].Value; }
        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_Persistent.ToArray())
                if (Object.IsAlive(call.Key)) call.Key.GetType().GetMethod(call.Value, Array.ConvertAll(args, a => a.GetType()))?.Invoke(call.Key, args);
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
