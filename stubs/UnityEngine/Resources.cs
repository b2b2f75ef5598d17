// Stands in for the Unity engine: Resources (TextAssets and prefab files from the build output's Resources folder, blank placeholders for the rest) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public TextAsset() { }
        public string text
        {
            get
            {
                using (var r = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) return r.ReadToEnd();
            }
        }
        public override string ToString() { return text; }
    }


    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        // The file of a Resources path, whatever its extension; the path's folders and name match regardless of case, as in Unity.
        static string FindFile(string path)
        {
            string dir = Root;
            string[] parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || !Directory.Exists(dir)) return null;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            string name = parts[parts.Length - 1];
            return Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        static TextAsset ReadText(string file)
        {
            return new TextAsset { name = Path.GetFileNameWithoutExtension(file), m_Bytes = File.ReadAllBytes(file) };
        }

        // A blank placeholder of the requested asset type named after its path; a GameObject is a template not in the scene.
        internal static Object Placeholder(string path, Type type)
        {
            string name = path.Replace('\\', '/').Split('/').Last();
            if (type == typeof(GameObject)) return GameObject.CreateTemplate(name);
            if (typeof(Component).IsAssignableFrom(type)) return GameObject.CreateTemplate(name).AddComponent(type);
            if (type.IsAbstract) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>
        /// A path with no matching file gives a blank placeholder of the requested type, or a
        /// template GameObject when Object is asked for, where Unity returns null. Only a TextAsset
        /// request, or an abstract non-component type, still gives null.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            string file = FindFile(path);
            bool prefab = file != null && systemTypeInstance != typeof(TextAsset) && file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
            bool text = file != null && !prefab && systemTypeInstance.IsAssignableFrom(typeof(TextAsset));
            if (!text && systemTypeInstance == typeof(TextAsset)) return null;
            Type kind = text ? typeof(TextAsset) : prefab || systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance;
            var key = (path.ToLowerInvariant(), kind);
            Object asset;
            if (s_Cache.TryGetValue(key, out asset) && Object.IsAlive(asset)) return asset;
            asset = text ? ReadText(file) : prefab ? PrefabFile.Build(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file)) : Placeholder(path, kind);
            s_Cache[key] = asset;
            return prefab && typeof(Component).IsAssignableFrom(systemTypeInstance) ? ((GameObject)asset).GetComponent(systemTypeInstance) : asset;
        }

        /// <summary>
        /// Nothing is unloaded and the cache is left as it is; the returned operation is already
        /// finished. In Unity this call frees unreferenced assets over time.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
        internal static void ResetCache() { s_Cache.Clear(); }
    }
}
