// Stands in for the Unity engine: PlayerPrefs kept in a file under persistentDataPath (read lazily, written through).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_File;
        static readonly object s_Lock = new object();

        static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
                if (s_Values != null && file == s_File) return s_Values;
                s_File = file;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] p = line.Split(' ');
                        if (p.Length != 3) continue;
                        string key = Encoding.UTF8.GetString(Convert.FromBase64String(p[1])), val = Encoding.UTF8.GetString(Convert.FromBase64String(p[2]));
                        if (p[0] == "i") s_Values[key] = int.Parse(val, CultureInfo.InvariantCulture);
                        else if (p[0] == "f") s_Values[key] = float.Parse(val, CultureInfo.InvariantCulture);
                        else s_Values[key] = val;
                    }
                return s_Values;
            }
        }
        /// <summary>
        /// Each set, and also DeleteKey and DeleteAll, rewrites the whole file at once in this
        /// stub. Unity instead keeps changes in memory and writes them to disk only on Save or when
        /// the application quits.
        /// </summary>
        static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Save(); } }
        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is T t ? t : defaultValue; }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { Values.Remove(key); Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }
        public static void Save()
        {
            lock (s_Lock)
            {
                var sb = new StringBuilder();
                foreach (var kv in Values)
                {
                    string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string val = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(type).Append(' ').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Key))).Append(' ')
                      .Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(val))).Append('\n');
                }
                File.WriteAllText(s_File, sb.ToString());
            }
        }
        internal static void ResetCache() { lock (s_Lock) { s_Values = null; s_File = null; } }
    }
}
