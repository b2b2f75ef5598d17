// Stands in for the Unity engine: Shader (a named placeholder; nothing is rendered).
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }
}
