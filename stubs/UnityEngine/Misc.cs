// Stands in for the Unity engine: SystemInfo, QualitySettings and the immediate-mode GUI (nothing is drawn).
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
    }

    public static class QualitySettings
    {
        public static int masterTextureLimit { get; set; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
