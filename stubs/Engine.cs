// Stand-in for the game's engine as the mod sees it through Il2CppInterop: Unity objects that all
// stay live, the clock the host advances, and Il2CppSystem's List. Nothing is rendered.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static nint _last;
        public nint Pointer { get; } = ++_last;
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T> { }
}

namespace UnityEngine
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        internal static readonly List<Object> Live = new();

        public Object() => Live.Add(this);

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public static void DontDestroyOnLoad(Object target) { }
    }

    [Flags]
    public enum HideFlags { DontUnloadUnusedAsset = 32 }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Time
    {
        /// <summary>Seconds since the start, unaffected by the time scale; the host advances it.</summary>
        public static float unscaledTime { get; set; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader? shader { get; set; }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float pointSize { get; set; }
        public float capLine { get; set; }
        public float scale { get; set; }
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SDFAA = 4165 }
}
