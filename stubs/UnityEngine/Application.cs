// Stands in for the Unity engine: Application (levels from the scenes registered on EngineLoop, paths, platform, Quit).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7,
        IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        static string s_LoadedLevelName = "";
        static int s_LoadedLevel = -1;
        static bool s_Loading;

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { string p = Path.Combine(Path.GetTempPath(), "game-cache"); Directory.CreateDirectory(p); return p; } }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            EngineLoop.Broadcast("OnApplicationQuit", null);
        }

        // Levels: the scenes registered on EngineLoop, in registration order.
        public static int levelCount { get { return EngineLoop.s_Scenes.Count; } }
        public static string loadedLevelName { get { return s_LoadedLevelName; } }
        public static int loadedLevel { get { return s_LoadedLevel; } }
        public static bool isLoadingLevel { get { return s_Loading; } }
        static string LevelName(int index) { return index >= 0 && index < levelCount ? EngineLoop.s_Scenes.Keys.ElementAt(index) : index.ToString(); }
        public static void LoadLevel(int index) { LoadLevel(LevelName(index)); }
        public static void LoadLevel(string name) { Load(name, null); }
        public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(LevelName(index)); }
        public static AsyncOperation LoadLevelAsync(string name) { var op = new AsyncOperation(); Load(name, op); return op; }

        static void Load(string name, AsyncOperation op)
        {
            s_Loading = true;
            EngineLoop.LoadScene(() =>
            {
                Action build;
                EngineLoop.s_Scenes.TryGetValue(name, out build);
                int index = EngineLoop.s_Scenes.Keys.ToList().IndexOf(name);
                EngineLoop.DestroySceneObjects();
                s_LoadedLevelName = name;
                s_LoadedLevel = index;
                Time.s_LevelLoadTime = Time.time;
                EngineLoop.BuildScene(build);
                s_Loading = false;
                if (op != null) op.m_Done = true;
                EngineLoop.Broadcast("OnLevelWasLoaded", index);
            });
        }

        internal static void ResetState() { s_LoadedLevelName = ""; s_LoadedLevel = -1; s_Loading = false; targetFrameRate = -1; runInBackground = false; }
    }

}
