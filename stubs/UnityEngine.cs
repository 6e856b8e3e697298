// Stand-in for the Unity engine: only the members that the plugin and the other stand-ins use.
// Nothing is drawn or scheduled; the host calls Awake itself.
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
    }

    public class MonoBehaviour : Object
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public readonly record struct Color(float r, float g, float b, float a)
    {
        public static Color red => new Color(1f, 0f, 0f, 1f);
    }
}
