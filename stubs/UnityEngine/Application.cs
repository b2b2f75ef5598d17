// Stands in for the Unity engine: Application (levels from the scenes registered on EngineLoop, paths, platform, Quit).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11
    }

    public static class Application
    {
        static string s_LoadedLevelName = "";
        static bool s_Loading;

        /// <summary>
        /// Always Android in this stub, while Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }

        public static string persistentDataPath
        {
            get
            {
                // Unity gives a fixed per-application folder and reads no environment variable.
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>
        /// Only logs the URL, while Unity opens it.
        /// </summary>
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
        public static bool isLoadingLevel { get { return s_Loading; } }
        public static void LoadLevel(string name)
        {
            s_Loading = true;
            EngineLoop.LoadScene(() =>
            {
                Action build;
                EngineLoop.s_Scenes.TryGetValue(name, out build);
                int index = EngineLoop.s_Scenes.Keys.ToList().IndexOf(name);
                EngineLoop.DestroySceneObjects();
                s_LoadedLevelName = name;
                EngineLoop.BuildScene(build);
                s_Loading = false;
                EngineLoop.Broadcast("OnLevelWasLoaded", index);
            });
        }

        internal static void ResetState() { s_LoadedLevelName = ""; s_Loading = false; }
    }
}
