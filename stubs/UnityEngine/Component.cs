// Stands in for the Unity engine: Component and Behaviour (enabled with OnEnable/OnDisable), and the script message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }


        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (this is Behaviour b) { b.Deactivate(); if (b.m_Awoken) Messages.Call(b, "OnDestroy", null, false); }
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            m_Destroyed = true;
            m_GameObject?.m_Components.Remove(this);
        }
    }

    // Behaviours (scripts and the engine's own behaviours) receive the script messages found by reflection.
    public class Behaviour : Component
    {
        internal bool m_Enabled = true, m_Awoken, m_Live, m_Started;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed) return;
                if (value) Activate(); else Deactivate();
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_Live; } }

        internal void Activate()
        {
            if (EngineLoop.Suspended) return;
            if (!m_Awoken) { m_Awoken = true; Messages.Call(this, "Awake", null, false); }
            if (m_Enabled && !m_Live && IsAlive(this) && m_GameObject.activeInHierarchy) { m_Live = true; Messages.Call(this, "OnEnable", null, false); }
        }
        internal void Deactivate()
        {
            if (this is MonoBehaviour mb && !(m_GameObject?.activeInHierarchy ?? false)) mb.StopAllCoroutines();
            if (!m_Live) return;
            m_Live = false;
            Messages.Call(this, "OnDisable", null, false);
        }
    }

    // Finds message methods (any access modifier, declared anywhere up the script's class chain) and calls them as Unity does.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // argCount -1: any method of that name with 0 or 1 parameters.
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_Cache)
            {
                MethodInfo m;
                if (s_Cache.TryGetValue(key, out m)) return m;
                for (Type t = type; t != null && t != typeof(Behaviour) && m == null; t = t.BaseType)
                    foreach (MethodInfo mi in t.GetMethods(Flags))
                    {
                        if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                        int n = mi.GetParameters().Length;
                        if (argCount >= 0 ? n == argCount : n <= 1) { m = mi; break; }
                    }
                s_Cache[key] = m;
                return m;
            }
        }

        internal static object Call(Behaviour target, string name, object arg, bool withArg)
        {
            MethodInfo m = withArg ? Find(target.GetType(), name, -1) : Find(target.GetType(), name, 0);
            if (m == null && !withArg && arg == null) return null;
            return Invoke(target, m, arg);
        }
        internal static void CallWith(Behaviour target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 1) ?? Find(target.GetType(), name, 0);
            Invoke(target, m, arg);
        }

        internal static object Invoke(Behaviour target, MethodInfo m, object arg)
        {
            if (m == null) return null;
            object result = null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                result = m.Invoke(m.IsStatic ? null : target, args);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (ArgumentException e) { Debug.LogException(e, target); }
            // Here any message that returns an IEnumerator is started as a coroutine on a live
            // script, while Unity does this for Start and some event messages but not for Update
            // or Awake.
            if (result is IEnumerator routine && target is MonoBehaviour mb && Object.IsAlive(mb)) return mb.StartCoroutine(routine);
            return result;
        }
    }
}
