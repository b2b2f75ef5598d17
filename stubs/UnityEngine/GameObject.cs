// Stands in for the Unity engine: GameObject (components, activation, tags, layers, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_DontDestroy, m_IsTemplate;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform(); t.m_GameObject = this;
            m_Components.Add(t);
            EngineLoop.Register(this);
        }
        // A blank placeholder asset (prefab): not in the scene, never active until instantiated.
        internal static GameObject CreateTemplate(string name) { var go = new GameObject(name); go.m_IsTemplate = true; return go; }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)m_Components[0]; } }
        /// <summary>
        /// Any string is accepted here; Unity throws a UnityException when the tag is not defined
        /// in the tag manager.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        /// <summary>
        /// Any integer is stored here, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = transform.m_Parent;
                return p == null ? !m_IsTemplate : p.gameObject.activeInHierarchy;
            }
        }
        // Active ignoring the template flag: what GetComponent*/SendMessage look through.
        internal bool ActiveChain { get { return m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.ActiveChain); } }
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            ChangeActivation(() => m_ActiveSelf = value);
        }
        public void SetActiveRecursively(bool state)
        {
            ChangeActivation(() => { foreach (Transform t in transform.SelfAndDescendants()) t.gameObject.m_ActiveSelf = state; });
        }

        // Applies a change, then sends Awake/OnEnable or OnDisable to the objects whose activeInHierarchy it turned.
        internal void ChangeActivation(Action change)
        {
            var tree = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            var before = tree.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool now = tree[i].activeInHierarchy;
                if (now && !before[i]) tree[i].OnActivated();
                else if (!now && before[i]) tree[i].OnDeactivated();
            }
        }
        internal void ActivateTree()
        {
            foreach (Transform t in transform.SelfAndDescendants().ToList())
                if (t.gameObject.activeInHierarchy) t.gameObject.OnActivated();
        }
        internal void OnActivated()
        {
            foreach (Component c in m_Components.ToArray())
                if (c is Behaviour b && IsAlive(b) && activeInHierarchy) b.Activate();
        }
        void OnDeactivated()
        {
            foreach (Component c in m_Components.ToArray())
                if (c is Behaviour b && IsAlive(b)) b.Deactivate();
        }

        // Components
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform)) return ReplaceTransform(componentType);
                return transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            c.name = name;
            m_Components.Add(c);
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Transform ReplaceTransform(Type type)
        {
            Transform old = transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this; t.name = name;
            t.CopyLocal(old);
            t.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            foreach (Transform ch in old.m_Children) { ch.m_Parent = t; t.m_Children.Add(ch); }
            old.m_Children.Clear();
            old.m_Destroyed = true;
            m_Components[0] = t;
            return t;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && IsAlive(c)) return c;
            return null;
        }
        public T GetComponent<T>() { object c = GetComponent(typeof(T)); return c == null ? default(T) : (T)c; }
        public Component[] GetComponents(Type type) { return m_Components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)).ToArray(); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { object c = GetComponentInChildren(typeof(T), includeInactive); return c == null ? default(T) : (T)c; }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            foreach (Transform t in transform.SelfAndDescendants())
                if (includeInactive || t.gameObject.ActiveChain) list.AddRange(t.gameObject.GetComponents(type));
            return list.ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            for (Transform t = transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.ActiveChain) list.AddRange(t.gameObject.GetComponents(type));
            return list.ToArray();
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

        // Find
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject r in EngineLoop.AllObjects())
                {
                    if (r.transform.m_Parent != null || r.name != parts[0] || !r.activeInHierarchy) continue;
                    Transform t = parts.Length > 1 ? r.transform.Find(parts[1]) : r.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineLoop.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        // Messages
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (Transform t in transform.SelfAndDescendants().ToList()) any |= t.gameObject.Deliver(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        internal bool Deliver(string methodName, object value)
        {
            if (!IsAlive(this) || !ActiveChain) return false;
            bool any = false;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour mb && IsAlive(mb) && Messages.Find(mb.GetType(), methodName, -1) != null)
                {
                    any = true;
                    Messages.Call(mb, methodName, value, true);
                }
            return any;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            var tree = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            foreach (GameObject g in tree)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is Behaviour b && IsAlive(b)) b.Deactivate();
            foreach (GameObject g in tree)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is Behaviour b && IsAlive(b) && b.m_Awoken) Messages.Call(b, "OnDestroy", null, false);
            transform.SetParentRaw(null);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour mb) mb.StopAllCoroutines(); }
                g.m_Destroyed = true;
                EngineLoop.Unregister(g);
            }
        }
    }
}
