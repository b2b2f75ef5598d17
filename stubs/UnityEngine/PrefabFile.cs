// Stands in for the Unity engine's prefab assets: builds a prefab template from the plain text file that the game ships
// for it. The first content line lists the root's components; "Path: Components" adds a child
// (by name or path) with its components; "field = value" sets a field (or property) of the root's first component that
// has it, "Path.field = value" one of the child's. Values: "text", numbers, true/false, enum names, (x, y[, z[, w]]),
// @Path (a child, or a component of it), <Path> (another prefab file), [N] (N wired entries), [v, v, ...], null;
// "Path.onClick = Method" is a button's inspector call of that method of the root's scripts, else of the nearest script above the
// button that has it (of an event with an argument, as a field's onValueChanged, a method that takes it; "Method(value)" a
// method that takes the inspector's own argument);
// "field[i].member = value" sets a field of entry i of an array or list of serializable objects or structs.
// Then every serialized reference still null whose type is an engine, UI or plug-in type gets a blank child of that
// type named after the field (a serializable object's under a child named after its own field and index), and null lists and arrays are made empty, as the inspector's defaults would be.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    static class PrefabFile
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        // A prefab file's text: its first line is a comment saying what it is.
        internal static bool IsPrefabText(byte[] bytes)
        {
            return bytes != null && bytes.Length > 2 && bytes[0] == (byte)'#' && bytes[1] == (byte)' ' && Array.IndexOf(bytes, (byte)0) < 0;
        }

        internal static GameObject Build(string name, string text)
        {
            GameObject root = GameObject.CreateTemplate(name);
            var explicitNull = new HashSet<(object, string)>();
            bool first = true;
            int lineNo = 0;
            foreach (string raw in text.Split('\n'))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try
                {
                    if (first) { first = false; AddComponents(root, line); continue; }
                    int eq = line.IndexOf('='), colon = line.IndexOf(':');
                    if (eq > 0 && (colon < 0 || eq < colon)) Assign(root, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim(), explicitNull);
                    else if (colon > 0) AddComponents(Child(root, line.Substring(0, colon).Trim(), true), line.Substring(colon + 1));
                    else throw new FormatException("not a component, child or value line");
                }
                catch (Exception e) { throw new FormatException("prefab " + name + ", line " + lineNo + ": " + line + ": " + e.Message, e); }
            }
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true)) WireObject(mb, explicitNull, 0);
            return root;
        }

        static void AddComponents(GameObject go, string list)
        {
            foreach (string token in list.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Type t = FindType(token);
                if (t == null) throw new FormatException("no component class " + token);
                if (go.GetComponent(t) == null || t == typeof(RectTransform)) go.AddComponent(t);
            }
        }

        internal static Type FindType(string name)
        {
            Type t;
            if (s_Types.TryGetValue(name, out t)) return t;
            var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(x => typeof(Object).IsAssignableFrom(x)).ToList();
            t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && x.Namespace == null)
                ?? all.FirstOrDefault(x => x.Name == name && x.Assembly == typeof(Object).Assembly) ?? all.FirstOrDefault(x => x.Name == name);
            if (t != null) s_Types[name] = t;
            return t;
        }

        // The child at a path under the root ("." or "" is the root itself); made, with the folders on its way, when asked.
        static GameObject Child(GameObject root, string path, bool create)
        {
            Transform t = root.transform;
            if (path == "." || path.Length == 0) return root;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.m_Children.FirstOrDefault(c => c.gameObject.name == part);
                if (next == null)
                {
                    if (!create) throw new FormatException("no child " + path);
                    next = NewChild(t, part).transform;
                }
                t = next;
            }
            return t.gameObject;
        }

        static GameObject NewChild(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParentRaw(parent);
            return go;
        }

        static void Assign(GameObject root, string left, string value, HashSet<(object, string)> explicitNull)
        {
            int entry = left.LastIndexOf("].", StringComparison.Ordinal);
            if (entry > 0) { AssignEntry(root, left.Substring(0, entry + 1), left.Substring(entry + 2), value); return; }
            int dot = left.LastIndexOf('.');
            GameObject target = dot < 0 ? root : Child(root, left.Substring(0, dot), true);
            string member = dot < 0 ? left : left.Substring(dot + 1);
            foreach (Component c in target.m_Components.Where(c => !(c is Transform)).Concat(new[] { target.transform }))
            {
                FieldInfo f = FindField(c.GetType(), member);
                if (f != null)
                {
                    object v = Parse(root, value, f.FieldType, f.Name);
                    if (v == null) explicitNull.Add((c, f.Name));
                    f.SetValue(c, v);
                    return;
                }
            }
            foreach (object o in target.m_Components.Where(c => !(c is Transform)).Concat(new object[] { target.transform, target }))
            {
                PropertyInfo p = o.GetType().GetProperty(member, BindingFlags.Instance | BindingFlags.Public);
                if (p != null && typeof(Events.UnityEventBase).IsAssignableFrom(p.PropertyType))
                {
                    // "onClick = Method": the inspector's call of a method of the root's scripts (a screen's button), else of the nearest
                    // script above the button that has it (a map island's); an event with an argument (a field's onValueChanged) hands it
                    // on to a method that takes one; "Method(argument)" gives the inspector's own
                    int open = value.IndexOf('(');
                    string name = open > 0 ? value.Substring(0, open) : value;
                    Type[] args = p.PropertyType.BaseType.IsGenericType ? p.PropertyType.BaseType.GetGenericArguments() : Type.EmptyTypes;
                    Func<Component, MethodInfo> find = c => open > 0 ? c.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1) : c.GetType().GetMethod(name, args);
                    Component script = root.m_Components.Concat(target.GetComponentsInParent<MonoBehaviour>(true)).FirstOrDefault(c => find(c) != null)
                        ?? throw new FormatException("no script on the root or above the button has " + name + "()");
                    object argument = open > 0 ? Parse(root, value.Substring(open + 1, value.Length - open - 2), find(script).GetParameters()[0].ParameterType, name) : null;
                    ((Events.UnityEventBase)p.GetValue(o)).m_Persistent.Add((script, name, argument));
                    return;
                }
                if (p == null || !p.CanWrite) continue;
                if (o is GameObject && member == "layer" && !char.IsDigit(value[0]) && value[0] != '-')
                    { target.layer = LayerMask.NameToLayer(value); return; }
                p.SetValue(o, Parse(root, value, p.PropertyType, member));
                return;
            }
            if (member == "active") { target.m_ActiveSelf = bool.Parse(value); return; }
            throw new FormatException("no field or property " + member + " on " + target.name);
        }

        // "list[i].member = value": a field of entry i of an array or list of serializable objects or structs.
        static void AssignEntry(GameObject root, string list, string member, string value)
        {
            int open = list.LastIndexOf('['), dot = list.LastIndexOf('.', open);
            GameObject target = dot < 0 ? root : Child(root, list.Substring(0, dot), true);
            string name = list.Substring(dot + 1, open - dot - 1);
            int index = int.Parse(list.Substring(open + 1, list.Length - open - 2), CultureInfo.InvariantCulture);
            foreach (Component c in target.m_Components.Where(c => !(c is Transform)))
            {
                FieldInfo f = FindField(c.GetType(), name);
                if (f == null || !(f.GetValue(c) is IList entries)) continue;
                object e = entries[index];
                FieldInfo g = e.GetType().GetField(member, Fields) ?? throw new FormatException("no field " + member + " on " + e.GetType().Name);
                g.SetValue(e, Parse(root, value, g.FieldType, g.Name));
                entries[index] = e;	// a struct entry is a copy
                return;
            }
            throw new FormatException("no array or list " + name + " on " + target.name);
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
                if (f != null && !f.IsInitOnly && !f.IsLiteral) return f;
            }
            return null;
        }

        static object Parse(GameObject root, string value, Type type, string fieldName)
        {
            if (value == "null") return null;
            if (value.StartsWith("\"")) return Unquote(value);
            if (value.StartsWith("@")) return AsType(Child(root, value.Substring(1), false), type);
            if (value.StartsWith("<") && value.EndsWith(">"))
            {
                var prefab = (GameObject)Resources.Load(value.Substring(1, value.Length - 2), typeof(GameObject));
                return AsType(prefab, type);
            }
            if (value.StartsWith("[") && value.EndsWith("]")) return ParseList(root, value.Substring(1, value.Length - 2).Trim(), type, fieldName);
            if (value.StartsWith("(") && value.EndsWith(")"))
            {
                float[] n = value.Substring(1, value.Length - 2).Split(',').Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
                if (type == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
                return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
            }
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(string)) return value;
            if (type == typeof(LayerMask)) return (LayerMask)int.Parse(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static string Unquote(string value)
        {
            string s = value.Substring(1, value.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\\"", "\"").Replace("\\\\", "\\");
        }

        static object AsType(GameObject go, Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object)) return go;
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform)) return go.transform is RectTransform ? go.transform : go.ReplaceTransform(typeof(RectTransform));
            return go.GetComponent(type) ?? (type.IsAbstract ? throw new FormatException(go.name + " holds no " + type.Name) : go.AddComponent(type));
        }

        static Type ElementType(Type type)
        {
            return type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        // [N]: N entries, each a wired blank child named after the field (or a new serializable object); [a, b]: the listed values.
        static object ParseList(GameObject root, string inner, Type type, string fieldName)
        {
            Type element = ElementType(type);
            if (element == null) throw new FormatException(fieldName + " is no array or list");
            var items = new List<object>();
            int count;
            if (int.TryParse(inner, out count) && !(element.IsPrimitive && inner.Contains(",")))
                for (int i = 0; i < count; i++) items.Add(NewEntry(root, element, fieldName + i));
            else if (inner.Length > 0)
                foreach (string part in SplitTop(inner)) items.Add(Parse(root, part.Trim(), element, fieldName));
            if (type.IsArray)
            {
                Array a = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            IList list = (IList)Activator.CreateInstance(type);
            foreach (object o in items) list.Add(o);
            return list;
        }

        static IEnumerable<string> SplitTop(string s)
        {
            int depth = 0; bool quoted = false; var sb = new StringBuilder();
            foreach (char ch in s)
            {
                if (ch == '"') quoted = !quoted;
                if (!quoted && (ch == '(' || ch == '[' || ch == '<')) depth++;
                if (!quoted && (ch == ')' || ch == ']' || ch == '>')) depth--;
                if (ch == ',' && depth == 0 && !quoted) { yield return sb.ToString(); sb.Clear(); continue; }
                sb.Append(ch);
            }
            yield return sb.ToString();
        }

        static object NewEntry(GameObject root, Type element, string name)
        {
            if (typeof(Object).IsAssignableFrom(element))
            {
                GameObject go = root.transform.m_Children.Select(c => c.gameObject).FirstOrDefault(g => g.name == name) ?? NewChild(root.transform, name);
                return AsType(go, element);
            }
            if (element == typeof(string)) return "";
            return Activator.CreateInstance(element, true);
        }

        static bool IsEngineType(Type t)
        {
            string asm = t.Assembly.GetName().Name;
            return asm == "UnityEngine" || asm == "Plugins";
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        // The inspector's defaults for one game component (or serializable object) on the prefab. A serializable object's
        // engine references go under a child named after its field (and index) on its holder's object.
        static void WireObject(object obj, HashSet<(object, string)> explicitNull, int depth, Func<GameObject> owner = null)
        {
            if (obj is Component comp) { if (IsEngineType(comp.GetType())) return; owner = () => comp.gameObject; }
            for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || explicitNull.Contains((obj, f.Name))) continue;
                    Type type = f.FieldType;
                    object v = f.GetValue(obj);
                    if (v != null && !(v is Object o && !Object.IsAlive(o)))
                    {
                        if (depth >= 3) continue;
                        if (ElementType(type) != null)
                        {
                            int i = 0;
                            foreach (object e in (IEnumerable)v) { string entry = f.Name + i++; if (e != null && IsSerializableClass(e.GetType())) WireObject(e, explicitNull, depth + 1, Holder(owner, entry)); }
                        }
                        else if (IsSerializableClass(type)) WireObject(v, explicitNull, depth + 1, Holder(owner, f.Name));
                        continue;
                    }
                    if (ElementType(type) != null)
                        f.SetValue(obj, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
                    else if (IsSerializableClass(type) && depth < 3)
                    {
                        object inner = Activator.CreateInstance(type, true);
                        f.SetValue(obj, inner);
                        WireObject(inner, explicitNull, depth + 1, Holder(owner, f.Name));
                    }
                    else if (typeof(Events.UnityEventBase).IsAssignableFrom(type) && !type.IsAbstract)
                        f.SetValue(obj, Activator.CreateInstance(type, true));
                    else if (owner != null && (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && IsEngineType(type) && !type.IsAbstract)))
                    {
                        GameObject child = Holder(owner, f.Name)();
                        object wired = AsType(child, type);
                        if (wired is UI.Selectable && child.GetComponent<UI.Graphic>() == null) child.AddComponent<UI.Image>();	// its target graphic
                        f.SetValue(obj, wired);
                    }
                }
        }

        static Func<GameObject> Holder(Func<GameObject> owner, string name)
        {
            if (owner == null) return null;
            return () => { GameObject o = owner(); return o.transform.m_Children.Select(c => c.gameObject).FirstOrDefault(g => g.name == name) ?? NewChild(o.transform, name); };
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && !IsEngineType(t) && t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null;
        }
    }
}
